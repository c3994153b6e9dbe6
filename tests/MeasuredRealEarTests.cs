using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.AutoRealEar.Simulated;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.MeasuredRealEar;
using PRINOZO.VirtualFitting.Services.MeasuredRealEar.Factory;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.RealEarModeling
{
    /// <summary>
    /// The measured real-ear service as its factory makes it, reached through 065's real-ear data manager as the wizard's
    /// unaided and aided steps call it (096 AutoRealEarViewModel ProcessREUGCurves, RemTool_AidedOperation_AreMeasurementsWithinTolerance).
    /// </summary>
    public class MeasuredRealEarTests
    {
        // The formula's average real-ear unaided gain (011's conversion service) at every band.
        private const double Average = 5;

        private readonly List<string> _stored = new();
        private readonly Dictionary<string, object> _subFeature = new();
        private int _targetMatches;
        private readonly AutoRealEarMeasurementDataManager _manager;

        public MeasuredRealEarTests()
        {
            var service = new MeasuredRealEarServiceFactory().CreateComponent(null);
            var conversion = Answers.Create<IAcousticViewConversionService>(("GetAverageRealEarUnaidedGain",
                a => new Spectrum(((SpectrumDefinition)a[0]).Frequencies.Select(_ => Average), (SpectrumDefinition)a[0])));
            var formula = Answers.Create<IAdjustment<FittingFormulaName>>(("get_Position", _ => FittingFormulaName.NalNl2));
            DependencyResolver.Resolve(new[] { service }, new object[] { conversion, Answers.Create<IFittingConfigurationFeature>(("get_FittingFormula", _ => formula)) });

            var aid = Aid.Create(service, conversion);
            var instrument = Answers.Create<IFittingInstrument>(("get_VirtualHearingAid", _ => aid),
                ("get_ModelAndTargetParameters", _ => Answers.Create<IModelAndTargetParameters>(("get_FittingFormula", _ => FittingFormulaName.NalNl2))),
                ("get_BestFitter", _ => Answers.Create<IBestFitter>(("TargetMatchAll", _ => _targetMatches++))));
            var subFeature = Answers.Create<IAutoRealEarMeasurementSubFeature>(
                ("set_MeasuredRealEarUnaidedGain", a => _subFeature["REUG"] = a[0]), ("get_MeasuredRealEarUnaidedGain", _ => _subFeature.GetValueOrDefault("REUG")),
                ("set_MeasuredModelError", a => _subFeature["Error"] = a[0]), ("get_MeasuredModelError", _ => _subFeature.GetValueOrDefault("Error")),
                ("set_UseMeasuredRealEarUnaidedGain", a => _subFeature["UseREUG"] = a[0]), ("set_UseMeasuredModelError", a => _subFeature["UseError"] = a[0]));

            // 065 FittingDataManager binds the manager to each aid; the wizard's launch (InitializeTargetsAndResetDataManager)
            // starts its tracker with the tool's levels and average target.
            _manager = (AutoRealEarMeasurementDataManager)RuntimeHelpers.GetUninitializedObject(typeof(AutoRealEarMeasurementDataManager));
            Set("_logger", BasicLogManager.GetLogger(typeof(AutoRealEarMeasurementDataManager)));
            Set("_instrument", instrument);
            Set("_autoRealEarMeasurementSubFeature", subFeature);
            var levels = new System.Collections.ObjectModel.ReadOnlyDictionary<InputLevelCategory, int>(new Dictionary<InputLevelCategory, int> { [InputLevelCategory.Quiet] = 55, [InputLevelCategory.Average] = 65, [InputLevelCategory.Loud] = 75 });
            var targets = new Dictionary<InputLevelCategory, SortedList<int, double>> { [InputLevelCategory.Average] = Curve(f => 80) };
            var tracker = typeof(AutoRealEarMeasurementDataManager).Assembly.GetType(typeof(AutoRealEarMeasurementDataManager).Namespace + ".AutoRealEarMeasurementTracker");
            Set("Tracker", Activator.CreateInstance(tracker, "REM Simulator", levels, targets, false, false, null));
        }

        private void Set(string name, object value)
        {
            var type = typeof(AutoRealEarMeasurementDataManager);
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            if (type.GetField(name, flags) is { } field) field.SetValue(_manager, value);
            else type.GetProperty(name, flags).SetValue(_manager, value);
        }

        private static SortedList<int, double> Curve(Func<int, double> level) =>
            new(SpectrumDefinition.ThirdOctave.Frequencies.ToDictionary(f => f, level));

        private static Spectrum ToSpectrum(SortedList<int, double> points) => new(points.Values, new SpectrumDefinition(points.Keys));

        private static Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>> Measured(Func<int, double> level) =>
            new() { [InputLevelCategory.Average] = new LevelCurveSetModel<int, double>(InputLevelCategory.Average, 65, Curve(level)) };

        /// <summary>Hands the aid's components out as the virtual hearing aid's container does.</summary>
        public class Aid : DispatchProxy
        {
            private object[] _components;

            public static IVirtualHearingAid Create(params object[] components)
            {
                var aid = DispatchProxy.Create<IVirtualHearingAid, Aid>();
                ((Aid)(object)aid)._components = components;
                return aid;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IComponentContainer.GetComponent) ? _components.FirstOrDefault(targetMethod.ReturnType.IsInstanceOfType) : null;
        }

        [Fact]
        public void TheSimulatedToolsUnaidedGainAndTheAidedErrorAreCheckedAndStoredAndTheTargetMatched()
        {
            var unaided = ToSpectrum(new SimpleSimulatedRemTool(null).GenerateREUGCurve());

            Assert.True(_manager.IsMeasuredRealEarUnaidedGainWithinTolerance(unaided));
            _manager.ProcessAndSaveRealEarUnaidedGain(unaided);

            Assert.Equal(unaided.Levels, ((Spectrum)_subFeature["REUG"]).Levels);
            Assert.Equal(true, _subFeature["UseREUG"]);
            Assert.Equal(1, _targetMatches);

            // The aided step: the measured average response against the tool's average target.
            Assert.True(_manager.IsMeasuredModelErrorWithinTolerance(Measured(f => f < 1000 ? 78 : 83)));
            _manager.SaveMeasuredModelError();

            Assert.Equal(SpectrumDefinition.ThirdOctave.Frequencies.Select(f => f < 1000 ? -2.0 : 3.0), ((Spectrum)_subFeature["Error"]).Levels);
            Assert.Equal(true, _subFeature["UseError"]);
            Assert.Equal(2, _targetMatches);
        }

        /// <summary>
        /// A band with no level or one the aid can't hold is out of tolerance; where the user goes on, a band with no level
        /// takes the formula's average unaided gain.
        /// </summary>
        [Fact]
        public void ABandTheAidCantStoreIsOutOfToleranceAndOneWithNoLevelTakesTheAverage()
        {
            var unaided = ToSpectrum(Curve(f => f == 8000 ? double.NaN : 10));

            Assert.False(_manager.IsMeasuredRealEarUnaidedGainWithinTolerance(unaided));
            _manager.ProcessAndSaveRealEarUnaidedGain(unaided);

            Assert.Equal(SpectrumDefinition.ThirdOctave.Frequencies.Select(f => f == 8000 ? Average : 10), ((Spectrum)_subFeature["REUG"]).Levels);
            Assert.False(_manager.IsMeasuredModelErrorWithinTolerance(Measured(f => f == 4000 ? 150 : 80)));
        }

        /// <summary>
        /// Real-ear data stored before the manual-adjustment step existed has no manual lists; the wizard's reload
        /// (096 AutoRealEarViewModel) reads it as holding no such measurements and takes the MPO level and the last
        /// measured time from the automatic ones.
        /// </summary>
        [Fact]
        public void RealEarDataStoredWithoutTheManualAdjustmentListsLoadsFromTheAutomaticOnes()
        {
            var measured = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            LevelCurveSetModel<int, double> At(InputLevelCategory category, int level) => new(category, level, Curve(f => 80)) { Timestamp = measured };
            var stored = new RemTargetMatchModel
            {
                Targets = new[] { At(InputLevelCategory.Average, 65) },
                AutomaticInitialMeasurements = new[] { At(InputLevelCategory.Loud, 80) },
                AutomaticValidationMeasurements = new[] { At(InputLevelCategory.MPO, 90) },
                AutomaticValidationSpeechRegions = Array.Empty<LevelCurveSetModel<int, double>>(),
            }.Serialize();

            var model = RemTargetMatchModel.Deserialize(stored);

            Assert.True(model.HasAnyLoudMeasurements);
            Assert.False(model.HasAnySoftMeasurements);
            Assert.Equal(90, model.MPOLevel);
            Assert.Empty(model.MostRecentManualAdjustValidationMeasurements);
            Assert.Equal(measured, model.MostRecentTimestampUtc);
        }

        /// <summary>
        /// The tinnitus stimulus modelled in the ear as one A-weighted free-field level: a flat 60 dB, less the real-ear to
        /// free-field offsets, A-weighted and summed as power over the 100 Hz grid.
        /// </summary>
        [Fact]
        public void ATinnitusStimulusInTheEarGivesOneWeightedFreefieldLevel()
        {
            var level = PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation.TinnitusStimulusToWeightedFreefieldCalculator
                .GetOverallFreefieldLevelInDbA(new Spectrum(60, SpectrumDefinition.ThirdOctave));

            Assert.Equal(74.6, level, 1);
        }

        /// <summary>
        /// A tinnitus model handed to the tinnitus modelling service as its dependency: a change of the model's plumbing or
        /// receiver, which it reports as its own model change, reaches the service's listeners too.
        /// </summary>
        [Fact]
        public void AnInjectedTinnitusModelsChangesAreReportedByTheTinnitusModellingService()
        {
            EventHandler<ModelChangedEventArgs> modelsListeners = null;
            var model = Answers.Create<ITinnitusModel>(
                ("add_ModelChanged", a => modelsListeners += (EventHandler<ModelChangedEventArgs>)a[0]));
            var service = new TinnitusModelingService(Answers.Create<ITinnitusModelFactory>(), 1);
            DependencyResolver.Resolve(new object[] { service }, new object[] { model, Answers.Create<IElectroAcousticModel>() },
                type => DispatchProxy.Create(type, typeof(Answers)));
            var changes = new List<ModelChangedEventArgs>();
            service.ModelChanged += (_, e) => changes.Add(e);

            var change = new ModelChangedEventArgs();
            modelsListeners?.Invoke(model, change);

            Assert.Equal(new[] { change }, changes);
        }
    }
}
