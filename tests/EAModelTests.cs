using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.AcousticTranslations.Factory;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Constants.Implementation;
using PRINOZO.Common.EAModel.Implementation;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.EAModel.Inputs.Implementation;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using Xunit;

namespace ProFit.Tests.EAModel
{
    /// <summary>
    /// The four segment electro-acoustic model as the program builds it: DefaultModelInputFactory
    /// reads the model inputs from the product data (written here as Melverex SQLite exports under a
    /// temporary common data path), the compression settings are put in as the Meco feature does,
    /// and ElectroAcousticModel discovers its factories, which create the stages, calculations,
    /// constants and calibration, and resolves them against the inputs. The product is plain: a
    /// flat microphone of -35 dB re 1 V/Pa, 20 dB preamplifier gain, a flat receiver giving 110 dB
    /// SPL at full scale and saturating at 130 dB SPL; the compression is linear, 20 dB in every
    /// channel.
    /// </summary>
    public sealed class FourSegmentModelTests : IDisposable
    {
        private const int ConfigurationId = 4711;

        // Lamarr firmware, old compressor: the four segment model with the MECO constant set.
        private static readonly FirmwareConfigurationVersion Lamarr = new FirmwareConfigurationVersion(20, 1, 1, 1, 0);

        private static readonly SpectrumDefinition Grid = SpectrumDefinition.Broadband100;

        private readonly string _commonDataPath = Directory.CreateTempSubdirectory().FullName;

        public FourSegmentModelTests() => WriteProductData(_commonDataPath);

        /// <summary>The product's master and segment exports, as described above, under the common data path.</summary>
        internal static void WriteProductData(string commonDataPath)
        {
            var productData = Directory.CreateDirectory(Path.Combine(commonDataPath, "ZenrovioProductData")).FullName;
            Execute(Path.Combine(productData, "MasterMelverexExport.db"),
                "CREATE TABLE PROGRAM (ID INTEGER, NAME TEXT)",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, RELEASE_PROGRAM_ID INTEGER)",
                "INSERT INTO PROGRAM VALUES (3, 'Orion')",
                "INSERT INTO HEARING_AID_CONFIGURATION VALUES (1, 4711, 3)");
            string FlatData(double level) => string.Join(",", Enumerable.Repeat(level.ToString(System.Globalization.CultureInfo.InvariantCulture), Grid.Count));
            Execute(Path.Combine(productData, "OrionMelverexExport.db"),
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, HEARING_AID_DESIGN_CONFIGURATION_ID INTEGER)",
                "CREATE TABLE HEARING_AID_DESIGN_CONFIGURATION (ID INTEGER, HEARING_AID_DESIGN_ID INTEGER)",
                "CREATE TABLE HEARING_AID_DESIGN_CONFIGURATION_ELECTROACOUSTIC_PART (HEARING_AID_DESIGN_CONFIGURATION_ID INTEGER, ELECTROACOUSTIC_PART_ID INTEGER)",
                "CREATE TABLE SPECTRUM_FOR_ELECTROACOUSTIC_PART (ELECTROACOUSTIC_PART_ID INTEGER, SPECTRUM_TYPE INTEGER, SPECTRUM_DATA TEXT)",
                "CREATE TABLE HEARING_AID_DESIGN_AUDIO_INPUT_CONFIGURATION (HEARING_AID_DESIGN_ID INTEGER, INPUT_TYPE TEXT, NOMINAL_AMP_GAIN REAL, NOMINAL_DECIMATION_FILTER_GAIN REAL)",
                "INSERT INTO HEARING_AID_CONFIGURATION VALUES (7, 4711, 70)",
                "INSERT INTO HEARING_AID_DESIGN_CONFIGURATION VALUES (70, 700)",
                "INSERT INTO HEARING_AID_DESIGN_CONFIGURATION_ELECTROACOUSTIC_PART VALUES (70, 1), (70, 2), (70, 3)",
                $"INSERT INTO SPECTRUM_FOR_ELECTROACOUSTIC_PART VALUES (1, 2, '{FlatData(-35)}'), (2, 5, '{FlatData(0)}'), (2, 6, '{FlatData(0)}'), (3, 4, '{FlatData(110)}'), (3, 7, '{FlatData(130)}')",
                "INSERT INTO HEARING_AID_DESIGN_AUDIO_INPUT_CONFIGURATION VALUES (700, 'FrontMicrophone', 20, 0), (700, 'Telecoil', 5, 0)");
        }

        public void Dispose()
        {
            Directory.Delete(_commonDataPath, true);
        }

        internal static void Execute(string file, params string[] statements)
        {
            using (var connection = new SQLite.SQLiteConnection(file))
            {
                foreach (var statement in statements)
                {
                    connection.Execute(statement);
                }
            }
        }

        /// <summary>The acoustic parameter source under the common data path: the parameters the model translates.</summary>
        internal static void WriteAcousticParameters(string commonDataPath, params AcousticParamNameDefinition[] definitions)
        {
            var folder = Directory.CreateDirectory(Path.Combine(commonDataPath, "AcousticParameters")).FullName;
            new DataUnitSerializer<List<AcousticParamNameDefinition>>(AcousticParametersDataUnitDefinition.Common,
                    new GpbSerializer<List<AcousticParamNameDefinition>>(), DiscardCategorizedLogger.Common).WithEncryption()
                .SerializeToFile(definitions.ToList(), Path.Combine(folder, AcousticParamNameToDefinitionMapFactory.AcousticParameterMappingFileName));
        }

        private static Spectrum Flat(double level) => new Spectrum(Enumerable.Repeat(level, Grid.Count), Grid);

        private static ModelInputMeco LinearMeco(double oclThreshold = 0, double compressionRatio = 1)
        {
            var meco = ModelInputMeco.FromPresetCount(24, 2);
            foreach (var preset in meco.MutablePresets)
            {
                preset.ThresholdKneepoint1 = Enumerable.Repeat(-80d, 24).ToArray();
                preset.ThresholdKneepoint2 = Enumerable.Repeat(-70d, 24).ToArray();
                preset.ThresholdKneepoint3 = Enumerable.Repeat(-60d, 24).ToArray();
                preset.GainAtThresholdKneepoint1 = Enumerable.Repeat(20d, 24).ToArray();
                preset.GainAtThresholdKneepoint2 = Enumerable.Repeat(20d, 24).ToArray();
                preset.GainAtThresholdKneepoint3 = Enumerable.Repeat(20d, 24).ToArray();
                preset.CompressionRatio3 = Enumerable.Repeat(compressionRatio, 24).ToArray();
                preset.OCLThreshold = Enumerable.Repeat(oclThreshold, 24).ToArray();
            }
            return meco;
        }

        private IElectroAcousticModel CreateModel(ModelInputMeco meco, FirmwareConfigurationVersion version = null)
        {
            var commonDataPath = new CommonDataPath(_commonDataPath);
            var productData = new DefaultSQLiteReflectionDiscovery(commonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(commonDataPath));
            var inputs = new DefaultModelInputFactory(productData).CreateModelInputs(ConfigurationId, version ?? Lamarr, new[] { 0, 1 });
            inputs.AddOrReplace(meco);
            return new ElectroAcousticModel(version ?? Lamarr, commonDataPath, inputs);
        }

        private static Spectrum Full(IElectroAcousticModel model, Spectrum input)
        {
            var intermediate = new IntermediateModelData();
            return model.GetComponent<IModelCalculations>().GetModelCalculation(ModelCalculationType.Full)
                .ProcessTowardsEar(input, MecoModelInputSource.Memory1, ref intermediate);
        }

        // The calibrant, 85 dB at 1100 Hz, reaches its channel's detector at 85 - 35 - 94 + 20 - 6
        // = -30 dB; the calibration is that level + 25 + 1.1163 = -3.8837 dB.
        private const double Calibration = -30 + 25 + 1.1163;

        // Acoustic model: the model built by the program's factories computes the output at the ear.
        [Fact]
        public void FullModelGivesTheOutputAtTheEarOfABroadbandInput()
        {
            var model = CreateModel(LinearMeco());

            var output = Full(model, Flat(60));

            // 60 dB SPL, microphone -35 - 94 less the calibration, preamplifier 20, channel gain
            // 20, model correction 2.2, receiver 110.
            const double expected = 60 - 35 - 94 - Calibration + 20 + 20 + 2.2 + 110;
            Assert.Equal(Grid, output.Definition);
            Assert.All(output.Levels, level => Assert.Equal(expected, level, 6));
            Assert.Equal(Calibration, model.GetComponent<IMicrophoneCalibration>().Value, 6);
        }

        // Acoustic model: a parameter named in the acoustic parameter source translates between its digital
        // and acoustic value through the model; a tone leaves the receiver at its digital level
        // plus the receiver's 110 dB SPL at full scale.
        [Fact]
        public void ToneLevelParameterTranslatesThroughTheModel()
        {
            WriteAcousticParameters(_commonDataPath, new AcousticParamNameDefinition("SineGeneratorTone", AcousticTranslatorType.ToneLevelTranslator, AnchoredAcousticProperty.Digital));
            var model = CreateModel(LinearMeco());
            var generator = model.GetComponent<IAcousticValuePairGenerator>();

            var pair = (IAcousticValuePair<Tone>)generator.GenerateAcousticValuePairFromDigital(model, new ParameterIdentifier("SineGeneratorTone"), new Tone(1000, -30));

            Assert.Equal(80, pair.AcousticValue.Level, 6);
            Assert.Null(generator.GenerateAcousticValuePairFromDigital(model, new ParameterIdentifier("VolumeControlPosition"), 3));
        }

        // The channel gain follows the kneepoints: above the third, a ratio of 2 halves the level
        // increase, so 20 dB more input gives 10 dB more output.
        [Fact]
        public void GainAboveTheThirdKneepointFollowsTheCompressionRatio()
        {
            var model = CreateModel(LinearMeco(compressionRatio: 2));

            var soft = Full(model, Flat(60)).Levels[20];
            var loud = Full(model, Flat(80)).Levels[20];

            Assert.Equal(10, loud - soft, 6);
        }

        // Below the first kneepoint, an expansion ratio of 0.5 doubles the level decrease: 10 dB
        // less input gives 20 dB less output.
        [Fact]
        public void GainBelowTheFirstKneepointFollowsTheExpansionRatio()
        {
            var meco = LinearMeco();
            foreach (var preset in meco.MutablePresets)
            {
                preset.ExpansionRatio = Enumerable.Repeat(0.5, 24).ToArray();
            }
            var model = CreateModel(meco);

            var soft = Full(model, Flat(10)).Levels[20];
            var softer = Full(model, Flat(0)).Levels[20];

            Assert.Equal(20, soft - softer, 6);
        }

        // The output limit holds the detected level plus the gain at the threshold: with a
        // threshold 20 dB below the detected level the channel gain drops from 20 to -20 dB.
        [Fact]
        public void OutputLimitLowersTheGainOfChannelsAboveTheThreshold()
        {
            var unlimited = Full(CreateModel(LinearMeco()), Flat(60));
            // Bin 1100 Hz lies in a channel of three bins, detected at the bin level + 10log10(3) - 6.
            var binLevel = 60 - 35 - 94 - Calibration + 20;
            var detected = binLevel + 10 * Math.Log10(3) - 6;

            var limited = Full(CreateModel(LinearMeco(oclThreshold: detected - 20)), Flat(60));

            Assert.Equal(unlimited[1100] - 40, limited[1100], 6);
        }

        // While saturation is prevented, no band exceeds the system saturation.
        [Fact]
        public void OutputIsHeldAtTheSystemSaturation()
        {
            var output = Full(CreateModel(LinearMeco(oclThreshold: 50)), Flat(110));

            Assert.All(output.Levels, level => Assert.Equal(130, level, 6));
        }

        [Fact]
        public void FirmwareBeforeTheFourSegmentModelHasNoModelFactory()
        {
            var hopper = new FirmwareConfigurationVersion(11, 1, 1, 1, 0);

            var error = Assert.Throws<InvalidOperationException>(() => CreateModel(LinearMeco(), hopper).GetComponent<IModelCalculations>());
            Assert.Contains("Could not find a Model Factory", error.Message);
        }

        [Fact]
        public void AModelWithoutTheInputsItsStagesNeedCannotBeBuilt()
        {
            Assert.Throws<UnknownComponentDependencyException>(() =>
                new ElectroAcousticModel(Lamarr, new CommonDataPath(_commonDataPath), new object[] { LinearMeco() }));
        }

        // The output level at the minimum limiter threshold follows a change of the model: a
        // receiver 10 dB less sensitive gives 10 dB less in every channel.
        [Fact]
        public void HighOutputLevelAtTheMinimumThresholdFollowsAModelChange()
        {
            var model = CreateModel(LinearMeco());
            var calculation = model.GetComponent<IModelCalculations>().GetModelCalculation(ModelCalculationType.HiOutputLevelMinOclThresholdDbspl);
            var data = new IntermediateModelData();
            var before = calculation.ProcessTowardsEar(new Spectrum(SpectrumDefinition.Broadband24), MecoModelInputSource.Memory1, ref data);

            var receiver = (IMutableModelInputReceiverData)model.GetComponent<IModelInputReceiverData>();
            receiver.SetAllReceiverData(receiver.HearClear2Response, receiver.SystemSaturation, Flat(100));
            var after = calculation.ProcessTowardsEar(new Spectrum(SpectrumDefinition.Broadband24), MecoModelInputSource.Memory1, ref data);

            Assert.All(before.Levels.Zip(after.Levels), pair => Assert.Equal(pair.First - 10, pair.Second, 6));
        }
    }

    /// <summary>
    /// The rules the model rests on: constant lookup by target, the stage chain and the input
    /// sources of the presets.
    /// </summary>
    public class EAModelRuleTests
    {
        [Fact]
        public void ConstantsAreFoundByTarget()
        {
            IConstantSet constants = new ConstantSetNP5BLEWireless(supportsNewCompressor: true);

            // Broadband and pure tone each have their own offset; a provider for All answers any.
            Assert.Equal(4, constants.GetConstant<IAttRelOffset>(SpectrumDefinition.Broadband24).Value);
            Assert.Equal(0, constants.GetConstant<IAttRelOffset>(new SpectrumDefinition(new[] { 1000 })).Value);
            Assert.Equal(2.2, constants.GetConstant<IModelCorrectionFactor>(ConstantTargets.OutputProcessing).Value);
            // General covers broadband, where the compressor offset is registered.
            Assert.Equal(24, constants.GetConstant<ICompressorTimeConstantOffset>(ConstantTargets.General).Values.Count);
            // A default query finds only constants registered for All.
            Assert.Throws<KeyNotFoundException>(() => constants.GetConstant<IAttRelOffset>());
            // Without the new compressor the offset is not in the set.
            Assert.Throws<KeyNotFoundException>(() => new ConstantSetNP5BLEWireless(false).GetConstant<ICompressorTimeConstantOffset>(ConstantTargets.General));
        }

        [Fact]
        public void VolumeControlGainCountsFromTheZeroPosition()
        {
            IVolumeControlGain gain = new VolumeControlGain();

            Assert.Equal(0, gain[VolumeControlGainTaperType.Log, gain.ZeroPositionFor(VolumeControlGainTaperType.Log)]);
            Assert.Equal(-4, gain[VolumeControlGainTaperType.Log, gain.ZeroPositionFor(VolumeControlGainTaperType.Log) - 2]);
            Assert.Throws<ArgumentOutOfRangeException>(() => gain[VolumeControlGainTaperType.Linear, 16]);
        }

        private sealed class Offset : IModelStage
        {
            private readonly double _offset;

            public Offset(ModelStageType type, double offset)
            {
                ModelStageType = type;
                _offset = offset;
            }

            public event EventHandler<ModelChangedEventArgs> ModelChanged { add { } remove { } }

            public ModelStageType ModelStageType { get; }

            public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData) => input + _offset;

            public DigitalInstrumentValues GetCurrentModelInputs() => new DigitalInstrumentValues();
        }

        [Fact]
        public void StageCollectionRunsItsStagesInOrderAndReplacesThemInPlace()
        {
            var model = new ModelStageCollection(new IModelStage[]
            {
                new Offset(ModelStageType.MicInput, 1), new Offset(ModelStageType.InputCircuit, 10), new Offset(ModelStageType.AcousticOutput, 100),
            });
            var data = new IntermediateModelData();
            var input = new Spectrum(new[] { 0d }, new SpectrumDefinition(new[] { 1000 }));

            Assert.Equal(111, model.ProcessTowardsEar(input, MecoModelInputSource.Global, ref data)[1000]);
            // Another name of the same stage selects it: DigitalInstrumentIn is the input circuit.
            Assert.Equal(110, model.SubModel(ModelStageType.DigitalInstrumentIn, ModelStageType.AcousticOutput).ProcessTowardsEar(input, MecoModelInputSource.Global, ref data)[1000]);
            Assert.Equal(1001, model.Replace(new Offset(ModelStageType.InputCircuit, 900)).ProcessTowardsEar(input, MecoModelInputSource.Global, ref data)[1000]);
            Assert.Throws<ArgumentException>(() => new ModelStageCollection(new IModelStage[] { new Offset(ModelStageType.Wola, 0), new Offset(ModelStageType.MicInput, 0) }));
            Assert.Throws<InvalidOperationException>(() => model.SubModel(ModelStageType.PdspMix, ModelStageType.AcousticOutput));
            Assert.Throws<InvalidOperationException>(() => model.Replace(new Offset(ModelStageType.ReceiverInput, 0)));
        }

        [Fact]
        public void PresetSourcesMapToPresetIndices()
        {
            Assert.Equal(0, MecoModelInputSource.Memory1.ToPresetIndex());
            Assert.Equal(MecoModelInputSource.LegacyStreamBoostMemory, 5.ToMecoModelInputSource());
            Assert.Null(MecoModelInputSource.Streaming.ToOptionalPresetIndex());
            Assert.Throws<ArgumentOutOfRangeException>(() => MecoModelInputSource.Global.ToPresetIndex());
            Assert.Throws<ArgumentOutOfRangeException>(() => 6.ToMecoModelInputSource());
        }

        // The firmware input to receiver input calculation runs from the input circuit through
        // the model correction, whose output is the receiver input.
        [Fact]
        public void FirmwareInputToReceiverInputEndsAtTheModelCorrection()
        {
            var calculation = new FirmwareInputToReceiverInput();
            typeof(FirmwareInputToReceiverInput).GetField("_fullModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(calculation, new ModelStageCollection(new IModelStage[]
                {
                    new Offset(ModelStageType.MicInput, 1), new Offset(ModelStageType.InputCircuit, 10), new Offset(ModelStageType.FirmwareOutput, 100),
                    new Offset(ModelStageType.ModelCorrectionStage, 1000), new Offset(ModelStageType.ReceiverInput, 10000),
                }));
            var data = new IntermediateModelData();

            Assert.Equal(1110, calculation.ProcessTowardsEar(new Spectrum(new[] { 0d }, new SpectrumDefinition(new[] { 1000 })), MecoModelInputSource.Global, ref data)[1000]);
        }

        // A missing optional spectrum is validated as a flat zero spectrum on the expected grid.
        [Fact]
        public void AMissingOptionalSpectrumValidatesAsZero()
        {
            var spectrum = ModelInputDataValidationService.Common.ValidateModeledInputSpectrum(null, SpectrumDefinition.Broadband24, "Optional", allowNull: true);

            Assert.Equal(SpectrumDefinition.Broadband24, spectrum.Definition);
            Assert.All(spectrum.Levels, level => Assert.Equal(0, level));
            Assert.Throws<FormatException>(() => ModelInputDataValidationService.Common.ValidateModeledInputSpectrum(null, SpectrumDefinition.Broadband24, "Required"));
        }
    }
}
