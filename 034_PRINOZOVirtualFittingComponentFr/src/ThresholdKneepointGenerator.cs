using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
    /// <summary>
    /// Produces threshold kneepoints the way the environmental detection generator produces its calibration
    /// levels: the program's input stimulus at the level (long-term average speech, or the music spectrum for
    /// music), plus the microphone location effect for an acoustic input, is run through the MECO stage of the
    /// acoustic model, and the envelope level of each MECO channel is its kneepoint.
    /// </summary>
    public class ThresholdKneepointGenerator : IThresholdKneepointGenerator
    {
        private static ThresholdKneepointGenerator _common;

        /// <summary>Shared instance, created lazily and thread-safely on first access.</summary>
        public static IThresholdKneepointGenerator Common => ThreadSafe.LazyInit(ref _common);

        public IReadOnlyList<double> GenerateThresholds(bool isNonAcoustic, bool isMusic, int level, IElectroAcousticModel electroAcousticModel, IModelSpectrumProvider modelSpectrumProvider,
            IInputStimulusDataProvider inputStimulusDataProvider, IAcousticViewConversionDataProvider acousticViewConversionDataProvider, IHearingAidConfiguration hearingAidConfiguration,
            IAcousticOptionsFeature acousticOptionsFeature, IChannelConfiguration channelConfiguration)
        {
            var inputSpectrum = isMusic
                ? inputStimulusDataProvider.GetMusicSpectrum100HzBandwidthAtLevel(level)
                : inputStimulusDataProvider.GetLtass100HzBandwidthAtLevel(level);

            // A non-acoustic input (streaming, telecoil) does not reach the microphones.
            if (!isNonAcoustic)
            {
                var microphoneLocationEffect = acousticViewConversionDataProvider.GetMicrophoneLocationEffect(acousticOptionsFeature.GetFitDepth(), hearingAidConfiguration);
                inputSpectrum += microphoneLocationEffect.AdaptWithInterpolation(inputSpectrum.Definition, InterpolationAlgorithm.InterpolationCurveFittingPi, ExtrapolationMethod.UsePointwisePiCalculatedValuesToEndsOfSpectrum);
            }

            using ((electroAcousticModel.GetComponent<IModelStageCollection>().GetStage(ModelStageType.MecoModel) as IMecGainStageOffsetProvider).SuppressApplyingCompressorTimeConstantOffset())
            {
                var convertedInputSpectrum = InputStimulusConverter.Common.ConvertInputToElectroAcousticModelCompliantSpectrum(inputSpectrum, modelSpectrumProvider, channelConfiguration);
                var intermediateModelData = new IntermediateModelData();
                var mecEnvelope = electroAcousticModel.GetComponent<IModelCalculations>().GetModelCalculation(ModelCalculationType.MecoModel).ProcessTowardsEar(convertedInputSpectrum, MecoModelInputSource.Substitute, ref intermediateModelData);

                // Falls back to a correction of 0 dB when the model has no constant set.
                var mecEnvelopeCorrectionFactor = electroAcousticModel.GetComponent<IConstantSet>()?.GetConstant<IMECEnvelopeBroadbandLevelCorrection>(ConstantTargets.Meco).Value ?? 0.0;

                return mecEnvelope.Levels.Take(channelConfiguration.MecoFirmwareChannelCount).Select(l => l - mecEnvelopeCorrectionFactor).ToArray();
            }
        }
    }
}
