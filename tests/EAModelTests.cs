using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Constants.Implementation;
using PRINOZO.Common.EAModel.Inputs.Implementation;
using Xunit;

namespace ProFit.Tests.EAModel
{
    /// <summary>
    /// The four segment electro-acoustic model as the program builds it: ElectroAcousticModel
    /// discovers its factories, which create the stages, calculations, constants and calibration,
    /// and resolves them against the model inputs. The inputs describe a plain device: a flat
    /// microphone of -35 dB re 1 V/Pa, 20 dB preamplifier gain, a flat receiver giving 110 dB SPL
    /// at full scale and a linear 20 dB compression setting in every channel.
    /// </summary>
    public class FourSegmentModelTests
    {
        // Lamarr firmware, old compressor: the four segment model with the MECO constant set.
        private static readonly FirmwareConfigurationVersion Lamarr = new FirmwareConfigurationVersion(20, 1, 1, 1, 0);

        private static readonly SpectrumDefinition Grid = SpectrumDefinition.Broadband100;

        private static Spectrum Flat(double level, SpectrumDefinition definition = null) =>
            new Spectrum(Enumerable.Repeat(level, (definition ?? Grid).Count), definition ?? Grid);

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

        private static IElectroAcousticModel CreateModel(ModelInputMeco meco, FirmwareConfigurationVersion version = null)
        {
            var inputs = new object[]
            {
                meco,
                new ModelInputMicrophoneData(Flat(-35)),
                new ModelInputCircuitData(Flat(0), Flat(0), 20, 0),
                new ModelInputReceiverData(Flat(110), null, Flat(130)),
                new ModelInputAcousticPlumbingData(Grid),
                new ModelInputVolumeControl((int)VolumeControlGainTaperType.Linear, 15),
                new ModelInputLimitToSystemSaturation(),
            };
            return new ElectroAcousticModel(version ?? Lamarr, new CommonDataPath(AppContext.BaseDirectory), inputs);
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

        // Job 11: the model built by the program's factories computes the output at the ear.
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
                new ElectroAcousticModel(Lamarr, new CommonDataPath(AppContext.BaseDirectory), new object[] { LinearMeco() }));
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
    }
}
