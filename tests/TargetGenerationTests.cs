using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Factory;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.WindowsImplementation.NativeTargets;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Tests.SessionSerialization;
using Xunit;

namespace ProFit.Tests.TargetGeneration
{
    /// <summary>
    /// Target generation as 132's factory makes it, the eStat multiplier-bias offsets (built in and from the
    /// files in Documents), and the deconvolution of the acoustic model optimization.
    /// </summary>
    public class TargetGenerationTests : IDisposable
    {
        private static readonly FirmwareConfigurationVersion Firmware = new FirmwareConfigurationVersion(12, 1, 1, 1, 0);

        /// <summary>The eStat offset tables' band layout.</summary>
        private static readonly SpectrumDefinition EstatBands = new SpectrumDefinition(150, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500,
            1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000, 9400);

        private readonly string _documents = Path.Combine(Path.GetTempPath(), "ProFitTargetGenerationTests-" + Guid.NewGuid().ToString("N"));

        public TargetGenerationTests() => Directory.CreateDirectory(_documents);

        public void Dispose() => Directory.Delete(_documents, true);

        /// <summary>The product database's maximum MECO gains: 24 channels of 40 dB; nothing else is asked.</summary>
        public class MaximumGains : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IMatrixDefiningParameterValuesProvider.GetMaximumMecoGainParameterValues)
                    ? Enumerable.Repeat(40d, 24).ToArray()
                    : throw new NotSupportedException(targetMethod.Name);
        }

        /// <summary>A feature the factory only looks for; any call fails the test.</summary>
        public class Unused : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod.Name);
        }

        /// <summary>The file system with Documents moved to the test's folder.</summary>
        public class DocumentsInTestFolder : DispatchProxy
        {
            public string Documents { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IDirectoryService.GetMyDocumentsDirectory)
                    ? Documents
                    : targetMethod.Invoke(DirectoryService.Common, args);
        }

        private IDirectoryService Documents()
        {
            var directoryService = DispatchProxy.Create<IDirectoryService, DocumentsInTestFolder>();
            ((DocumentsInTestFolder)(object)directoryService).Documents = _documents;
            return directoryService;
        }

        /// <summary>A target at each input level: 60 dB out for 40 dB in on every band (20 dB gain).</summary>
        private static Dictionary<int, FittingSpectrum> Target(params int[] inputLevels) => inputLevels.ToDictionary(level => level,
            level => new FittingSpectrum(new Spectrum(60, EstatBands), Bandwidth.ThirdOctave, new Spectrum(40, EstatBands), level, CouplerMode.EightCm3,
                InputStimulusType.Chirp60, LevelUnit.dBSPL));

        private static double[] Levels(IReadOnlyDictionary<int, FittingSpectrum> target, int inputLevel, params int[] frequencies) =>
            frequencies.Select(f => target[inputLevel].GetOutputSpectrum()[f]).ToArray();

        [Fact]
        public void FactoryMakesTheTargetGenerationServiceOfAnAidWithEnvironments()
        {
            var context = new VirtualFittingServiceFactoryContext(new HearingAidConfiguration(), Firmware, null, null, null,
                new IFeature[] { DispatchProxy.Create<IEnvironmentsFeature, Unused>() }, new Dictionary<string, ServiceData>(),
                new RepositoryContainer(new object[] { DispatchProxy.Create<IMatrixDefiningParameterValuesProvider, MaximumGains>() }, DiscardCategorizedLogger.Common),
                null, Logger.Common(), null, ApplicationCache.Common, FactoryOptions.Fitting);
            var factory = new TargetGenerationServiceFactory();

            Assert.True(factory.IsComponentSupportedFor(context));
            Assert.IsAssignableFrom<ITargetGenerationService>(factory.CreateComponent(context));
        }

        /// <summary>
        /// Elroto's vent interaction minimizer (132's factory hands it to the three-segment formula) on ear-level targets whose
        /// moderate gain rises through the vent's 2cc gain + 10 dB between 500 Hz and 1 kHz: below that crossing every level
        /// takes the same gain. The conversion stand-in moves between level and gain by the input level alone.
        /// </summary>
        [Fact]
        public void ElrotoTargetsBelowTheVentCrossingAllTakeTheSameGain()
        {
            var bands = new SpectrumDefinition(250, 500, 1000, 2000, 4000);
            FittingSpectrum Convert(FittingSpectrum from, CouplerMode couplerMode, LevelUnit levelUnit) => new FittingSpectrum(
                from.GetOutputSpectrum() + (from.LevelUnit == levelUnit ? 0 : levelUnit == LevelUnit.Gain ? -from.InputLevel : from.InputLevel),
                from.InputSpectrum, from.InputLevel, couplerMode, from.InputStimulusType, levelUnit);
            var conversion = Fake(typeof(IAcousticViewConversionService),
                ("ConvertToAcousticView", a => Convert((FittingSpectrum)a[0], (CouplerMode)a[1], (LevelUnit)a[2])),
                ("GetVentIn", _ => new Spectrum(0, bands)),
                ("ConvertToTwoCCGain", a => new FittingSpectrum(new Spectrum(new[] { 0d, -5, -15, -30, -40 }, bands), new Spectrum(65, bands), 65,
                    CouplerMode.TwoCc, InputStimulusType.Speech, LevelUnit.Gain)));
            var minimizer = new ThreeSegmentTargetVentInteractionMinimizer(Logger.Common(), new TargetGenerationOptions());
            DependencyResolver.Resolve(new object[] { minimizer }, new[] { conversion, Fake(typeof(IAcousticViewConversionDataProvider),
                ("GetMicrophoneLocationEffect", _ => new Spectrum(0, bands))), new HearingAidConfiguration() }, type => Fake(type));
            var moderateGains = new[] { 0d, 4, 15, 25, 30 };
            var targets = new[] { 50, 65, 80 }.ToDictionary(level => level, level => new FittingSpectrum(
                new Spectrum(moderateGains.Select(gain => level + gain + (65 - level) / 3.0), bands), new Spectrum(level, bands), level,
                CouplerMode.RealEar, InputStimulusType.Speech, LevelUnit.dBSPL));

            var minimized = minimizer.CreatesTargetThatMinimizesVentInteraction(targets, 0, FittingFormulaName.Elroto, default, CouplerMode.RealEar, null,
                EnvironmentName.Normal);

            var gainsAt250 = new[] { 50, 65, 80 }.Select(level => minimized[level].GetOutputSpectrum()[250] - level).ToArray();
            Assert.Equal(new[] { gainsAt250[1], gainsAt250[1] }, new[] { gainsAt250[0], gainsAt250[2] }, new ToleranceComparer());
        }

        #region SPL thresholds, the maximum output target and the targets on the DSL stand-in

        /// <summary>A feature or service of the aid of the given type, answering as FittingServicesTests.Answers does.</summary>
        private static object Fake(Type type, params (string Name, Func<object[], object> Handler)[] handlers)
        {
            var fake = DispatchProxy.Create(type, typeof(FittingServices.FittingServicesTests.Answers));
            foreach (var (name, handler) in handlers)
            {
                ((FittingServices.FittingServicesTests.Answers)fake).Values[name] = handler;
            }
            return fake;
        }

        /// <summary>
        /// The fitting screen's first show (096 AudiogramCurveViewModel): the threshold curve in SPL through the target generation
        /// service (as 065's AudiogramManager asks it) and the maximum output target from the provider 132's factory hands that
        /// service, for a Piccolo (Lamarr) aid, on a left-ear audiogram with no UCLs, a 5 dB hearing-aid RECD and a 10 dB insert
        /// RECD; both threw before.
        /// </summary>
        [Fact]
        public void SplThresholdsAndTheMaximumOutputTargetComeFromTheAudiogramOnTheDslStandIn()
        {
            var audiogramDefinition = new SpectrumDefinition(250, 500, 1000, 2000, 4000, 8000);
            var thresholds = new Spectrum(new[] { 30d, 35, 40, 50, 60, 95 }, audiogramDefinition);
            var audiogram = new Audiogram { AirConductionThresholds = new AudiogramSpectrum(audiogramDefinition.Frequencies.Select(f => new AudiogramPoint(f, (int)thresholds[f]))) };
            var recdDefinition = new SpectrumDefinition(125, 1000, 8000);
            var features = new[]
            {
                Fake(typeof(IFittingConfigurationFeature),
                    ("get_Side", _ => Fake(typeof(IAdjustment<HearingAidSide>), ("get_Position", _ => HearingAidSide.Left))),
                    ("get_FittingFormula", _ => Fake(typeof(IAdjustment<FittingFormulaName>), ("get_Position", _ => FittingFormulaName.Genesis)))),
                Fake(typeof(IPatientInformationFeature), ("GetAudiogramForSide", _ => audiogram), ("GetConductionThresholdsPreferringAverage", _ => thresholds)),
                Fake(typeof(IAcousticViewConversionDataProvider), ("GetInsertRealEarCouplerDifference", _ => new Spectrum(10, recdDefinition))),
                Fake(typeof(IAcousticViewConversionService), ("GetRealEarCouplerDifferenceForHearingAid", _ => new Spectrum(5, recdDefinition)),
                    ("ConvertToAcousticView", args => args[0])),
                Fake(typeof(IModelSpectrumProvider), ("GetInputSpectrumDefinition", _ => audiogramDefinition)),
                Fake(typeof(IEnvironmentsFeature), ("get_FeaturePresets", _ => Fake(typeof(IFeaturePresetCollection<IEnvironmentsFeaturePreset>),
                    ("GetEnumerator", _ => Enumerable.Empty<IEnvironmentsFeaturePreset>().GetEnumerator())))),
            };
            var context = new VirtualFittingServiceFactoryContext(new HearingAidConfiguration(), new FirmwareConfigurationVersion(20, 1, 1, 1, 0), null, null, null,
                new IFeature[] { DispatchProxy.Create<IEnvironmentsFeature, Unused>() }, new Dictionary<string, ServiceData>(),
                new RepositoryContainer(new object[] { DispatchProxy.Create<IMatrixDefiningParameterValuesProvider, MaximumGains>() }, DiscardCategorizedLogger.Common),
                null, Logger.Common(), null, ApplicationCache.Common, FactoryOptions.Fitting);
            MaximumTargetProviderUsingDslio maximumTargetProvider = null;
            var service = (ITargetGenerationService)new TargetGenerationServiceFactory(inspectDslioDependenciesCallback: (maximum, _, _) => maximumTargetProvider = maximum)
                .CreateComponent(context);
            DependencyResolver.Resolve(new object[] { service }, features.Append(new HearingAidConfiguration()), type => Fake(type));

            // 2cc: each threshold plus the insert earphone's RETSPL (1 kHz 5.5, 8 kHz 15.5 dB) less the hearing aid's RECD.
            var splThresholds = service.GetSplThresholds(CouplerMode.TwoCc);
            Assert.Equal(new[] { 40.5, 105.5 }, new[] { splThresholds[1000], splThresholds[8000] });

            // The predicted discomfort level: 100 dB HL, or the threshold + 10 where higher; to SPL less the insert RECD.
            var maximum = maximumTargetProvider.GenerateMaximumTarget(CouplerMode.TwoCc, (IPatientData)Fake(typeof(INotifyingPatientData)), FittingFormulaName.Genesis, false, null).GetOutputSpectrum();
            Assert.Equal(new[] { 95.5, 110.5 }, new[] { maximum[1000], maximum[8000] });
        }

        /// <summary>A Piccolo aid made by the program's factory on the tests' product data, its left ear with a sloping loss and measured UCLs.</summary>
        private static IVirtualHearingAid PiccoloAid(PiccoloAidProduct product)
        {
            var productData = new RepositoryContainer(new DefaultSQLiteReflectionDiscovery(product.CommonDataPath)
                .CreateDataAccessBundle(new RepositoryBindingContext(product.CommonDataPath)), DiscardCategorizedLogger.Common);
            var aid = product.CreateAid(new VirtualHearingAidFactory(product.CommonDataPath, productData, new PCFeatureDiscoveryMechanism(),
                new PCVirtualFittingServiceDiscoveryMechanism(), serviceData: new Dictionary<string, ServiceData>()));
            AudiogramSpectrum Levels(params int[] levels) =>
                new AudiogramSpectrum(AudiogramSpectrum.SpectrumDefinition.Frequencies.Select((frequency, i) => new AudiogramPoint(frequency, levels[i])));
            aid.GetComponent<IPatientInformationFeature>().LeftAudiogram = new Audiogram
            {
                AirConductionThresholds = Levels(10, 10, 10, 10, 10, 20, 30, 50, 50, 50, 50),
                UncomfortableLevel = Levels(100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100),
            };
            return aid;
        }

        /// <summary>
        /// Fitting, a fresh adult fitting: 047's formula list manager turns the shipped default (Genesis) into DSL v5 for an
        /// adult whose audiogram is valid for DSL, and that formula's first targets, as 065's first fit asks them, come from
        /// the DSL stand-in's half-gain rule through the whole correction chain: finite, and rising with the input level.
        /// </summary>
        [Fact]
        public void AFreshAdultFittingGetsDslWhoseTargetsRiseWithTheInputLevel()
        {
            using var product = new PiccoloAidProduct();
            var aid = PiccoloAid(product);
            var manager = (FittingFormulaListManager)RuntimeHelpers.GetUninitializedObject(typeof(FittingFormulaListManager));
            manager.SetSidesPresentInFitting(FittingSide.Left);
            var formula = (FittingFormulaName)typeof(FittingFormulaListManager).GetMethod("GetDefaultFittingFormulaInternal", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(manager, new object[] { new Pair<IAudiogram>(aid.GetComponent<IPatientInformationFeature>().LeftAudiogram, null), FittingFormulaName.Genesis, PatientAgeGroup.Adult });
            Assert.Equal(FittingFormulaName.Dslio5Rule, formula);

            AssertFiniteAndRisingWithTheInputLevel(TargetsInTheOutputView(aid, formula));
        }

        #endregion

        [Fact]
        public void EstatOffsetsMoveEachGainByItsMultiplierAndBiasAndLeaveOtherLevels()
        {
            var applied = new EstatOffsetApplier(Logger.Common(), Documents()).CreateOffsetAppliedTarget(Target(40, 100), FittingFormulaName.Estat, 0, null);

            // 40 dB: 150 Hz moves by 0.5 * 20 - 5, 1000 Hz by 0.1 * 20 - 7; 100 dB has no row.
            Assert.Equal(new[] { 65d, 55d }, Levels(applied, 40, 150, 1000), new ToleranceComparer());
            Assert.Equal(new[] { 60d, 60d }, Levels(applied, 100, 150, 1000));
        }

        [Fact]
        public void OffsetFilesInDocumentsReplaceEveryBuiltInRowAndRefuseShortRows()
        {
            File.WriteAllLines(Path.Combine(_documents, "EStatMultiplierOffsets.csv"), new[] { "level,values", "65," + string.Join(",", Enumerable.Repeat("0.5", 24)) });
            File.WriteAllLines(Path.Combine(_documents, "EStatBiasOffsets.csv"), new[] { "65," + string.Join(",", Enumerable.Repeat("-2", 24)) });

            var applied = new EstatOffsetApplier(Logger.Common(), Documents()).CreateOffsetAppliedTarget(Target(40, 65), FittingFormulaName.Estat, 0, null);

            Assert.Equal(new[] { 68d, 68d }, Levels(applied, 65, 150, 9400), new ToleranceComparer());
            Assert.Equal(new[] { 60d, 60d }, Levels(applied, 40, 150, 9400));

            File.WriteAllLines(Path.Combine(_documents, "EStatBiasOffsets.csv"), new[] { "65,-2,-2" });
            Assert.Throws<FormatException>(() => new EstatOffsetApplier(Logger.Common(), Documents()).CreateOffsetAppliedTarget(Target(65), FittingFormulaName.Estat, 0, null));
        }

        [Fact]
        public void DeconvolutionTakesTheStimulusOutOfTheResponse()
        {
            var random = new Random(7);
            var stimulus = Enumerable.Range(0, 64).Select(_ => random.NextDouble() - 0.5).ToArray();
            var impulse = new double[64];
            impulse[0] = 1;
            impulse[3] = -0.5;
            impulse[10] = 0.25;
            // The response is the stimulus circularly convolved with the impulse response.
            var response = Enumerable.Range(0, 64).Select(n => Enumerable.Range(0, 64).Sum(k => impulse[k] * stimulus[(n - k + 64) % 64])).ToArray();

            var deconvolved = ResponseDeconvolutionHelper.DeconvolveImpulseResponse(stimulus, response);

            Assert.Equal(impulse, deconvolved, new ToleranceComparer());
            Assert.Equal(new[] { 0d, 156.25, 312.5 }, ResponseDeconvolutionHelper.GetDeconvolutionFrequencySet(64, 20000).Take(3));
        }

        #region Genesis targets on the NAL stand-in

        // Fitting: the fitting screen's first targets of a Piccolo aid fitted with Genesis, asked as 065's FittingInstrument asks
        // them (the levels and view of the shipped preferences), through the product's own real-ear data (the NAL stand-in's
        // predictions, not a test's) and the NAL-NL1 insertion gains of the stand-in: every level gets a target, and the overlap
        // corrector leaves the converted levels apart.
        [Fact]
        public void GenesisTargetsOfAPiccoloAidAreComputedOnTheNalStandIn()
        {
            using var product = new PiccoloAidProduct();
            var target = TargetsInTheOutputView(PiccoloAid(product), FittingFormulaName.Genesis);

            Assert.Equal(new[] { InputLevelCategory.Soft, InputLevelCategory.Moderate, InputLevelCategory.Loud, InputLevelCategory.Max },
                target.Select(level => level.Key).OrderBy(category => category));
            AssertFiniteAndRisingWithTheInputLevel(target);
            var moderate = target[InputLevelCategory.Moderate].GetOutputSpectrum();
            Assert.True(moderate[4200] - moderate[500] > 10, moderate.ToString("f1"));
        }

        // Fitting with a formula the fitting screen offers: NAL-NL2's targets in the output view, on the stand-in's plain rules,
        // are finite and rise with the input level (its prescription calls threw before).
        [Fact]
        public void NalNl2TargetsInTheOutputViewAreFiniteAndRiseWithTheInputLevel()
        {
            using var product = new PiccoloAidProduct();
            AssertFiniteAndRisingWithTheInputLevel(TargetsInTheOutputView(PiccoloAid(product), FittingFormulaName.NalNl2));
        }

        /// <summary>A formula's targets, asked as 065's FittingInstrument asks them (the levels and output view of the shipped preferences).</summary>
        private static ITarget TargetsInTheOutputView(IVirtualHearingAid aid, FittingFormulaName formula) =>
            aid.GetComponent<ITargetGenerationService>().GenerateTargetForFittingFormula(formula,
                aid.GetComponent<IEnvironmentsFeature>().GetStarNormalPresetIndex(), new[] { 50, 65, 80, 200 }, CouplerMode.CouplerGain, LevelUnit.EarSPL,
                InputStimulusType.Speech);

        private static void AssertFiniteAndRisingWithTheInputLevel(ITarget target)
        {
            Assert.All(target.Values.SelectMany(level => level.GetOutputSpectrum().Levels), level => Assert.True(double.IsFinite(level)));
            double At2000(InputLevelCategory category) => target[category].GetOutputSpectrum()[2000];
            Assert.True(At2000(InputLevelCategory.Soft) < At2000(InputLevelCategory.Moderate), target[InputLevelCategory.Moderate].GetOutputSpectrum().ToString("f1"));
            Assert.True(At2000(InputLevelCategory.Moderate) < At2000(InputLevelCategory.Loud), target[InputLevelCategory.Loud].GetOutputSpectrum().ToString("f1"));
        }

        #endregion

        private sealed class ToleranceComparer : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-6;

            public int GetHashCode(double obj) => 0;
        }
    }
}
