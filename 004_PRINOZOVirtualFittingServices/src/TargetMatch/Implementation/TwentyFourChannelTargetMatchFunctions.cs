/*
 * Target-match functions for 24-channel Meco that add a cap on the lowest Meco channel's gain. The
 * cap comes from a 30 dB acoustic gain limit converted to digital gain for each firmware channel.
 * ApplyGainLimitsPerBand applies the cap first, then returns early for non-acoustic environments
 * or dedicated music; otherwise it runs the base limits. TargetMatchForMusicMeco runs the base
 * matching first and then applies the cap, except during a swap fit. The soft gain parameter is
 * the gain at threshold kneepoint 1.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.VolumeControl;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    public class TwentyFourChannelTargetMatchFunctions : TargetMatchFunctionsBase
    {
        public TwentyFourChannelTargetMatchFunctions(ITargetMatchFrequencyProvider targetMatchFrequencyProvider, ITargetMatchDeltaCalculator targetMatchDeltaCalculator, IGainLimitProvider gainLimitProvider, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer, ITargetMatchParameterIdentifierProvider targetMatchParameterIdentifierProvider) 
            : base(targetMatchFrequencyProvider, targetMatchDeltaCalculator, gainLimitProvider, digitalParameterValuesQuantizer, targetMatchParameterIdentifierProvider)
        {
            // The null check runs after the base constructor has already received the provider.
            targetMatchParameterIdentifierProvider.ThrowIfNull(nameof(targetMatchParameterIdentifierProvider));
        }

        public override void ApplyGainLimitsPerBand(IHearingAidConfiguration hearingAidConfiguration, IMecoControls mecoControls, IEnvironmentsFeature environmentsFeature, IAcousticOptionsFeature acousticOptionsFeature, bool isFrequencyTranslationTurnedOn, IVolumeControlFeature volumeControlFeature
            , IPatientInformationFeature patientInformationFeature, IFittingConfigurationFeature fittingConfigurationFeature, IElectroAcousticModel electroAcousticModel, IChannelConfiguration channelConfiguration)
        {
            // Because the cap comes before the early return, non-acoustic and dedicated-music
            // environments are still capped even though they skip the base limits.
            ApplyLowFrequencyGainLimits(mecoControls, channelConfiguration, electroAcousticModel);

            if (mecoControls.GetCurrentEnvironment().IsNonAcousticEnvironment || mecoControls.GetIsDedicatedMusicEnabled())
            {
                return;
            }

            base.ApplyGainLimitsPerBand(hearingAidConfiguration, mecoControls, environmentsFeature, acousticOptionsFeature, isFrequencyTranslationTurnedOn, volumeControlFeature, patientInformationFeature,
                fittingConfigurationFeature, electroAcousticModel, channelConfiguration);
        }

        public override void TargetMatchForMusicMeco(
            IHearingAidConfiguration hearingAidConfiguration, 
            IMecoControls mecoControls, 
            IEnvironmentsFeature environmentsFeature, 
            IAcousticOptionsFeature acousticOptionsFeature, 
            bool isFrequencyTranslationTurnedOn, 
            IVolumeControlFeature volumeControlFeature, 
            ComponentFramework.Data.ITarget target, 
            IChannelConfiguration channelConfiguration, 
            TargetGeneration.ITargetGenerationService targetGenerationService, 
            TargetMatchPurpose targetMatchPurpose, 
            IElectroAcousticModel electroAcousticModel)
        {
            base.TargetMatchForMusicMeco(
                hearingAidConfiguration,
                mecoControls,
                environmentsFeature,
                acousticOptionsFeature,
                isFrequencyTranslationTurnedOn,
                volumeControlFeature,
                target,
                channelConfiguration,
                targetGenerationService,
                targetMatchPurpose,
                electroAcousticModel);

            // During a swap fit the cap is skipped, so the low-channel gain positions set by the
            // base matching stay as they are.
            if (targetMatchPurpose != TargetMatchPurpose.TargetMatchDuringSwapFit)
            {
                ApplyLowFrequencyGainLimits(mecoControls, channelConfiguration, electroAcousticModel);
            }
        }

        /// <summary>
        /// Works only on the first Meco product channel and the first gain adjustment. It can lower
        /// the gain position but never raises it.
        /// </summary>
        private void ApplyLowFrequencyGainLimits(IMecoControls mecoControls, IChannelConfiguration channelConfiguration, IElectroAcousticModel electroAcousticModel)
        {
            IProductChannel lowestMecoProductChannel = channelConfiguration.MecoProductChannels[0];
            VirtualFitting.Features.Framework.Adjustments.IAdjustment<int> gainAdjustment = mecoControls.AllGains[0];
            double maxChannelGain = GetMaxGain(mecoControls, 0);
            // Starting at int.MaxValue lets the first Min take the first limit. If
            // FirmwareChannelIndexes is empty, the value stays at int.MaxValue and the position is
            // left unchanged.
            int minGainLimit = int.MaxValue;

            if (lowestMecoProductChannel.FirmwareChannelIndexes != null)
            {
                // Create a new limit for each firmware channel that makes up the sub channel lets explicitly do the min operator and promote its visibility
                foreach (var firmwareChannelIndex in lowestMecoProductChannel.FirmwareChannelIndexes)
                {
                    int gainLimit = GetLowFrequencyGainLimit(gainAdjustment, firmwareChannelIndex, mecoControls, 
                        electroAcousticModel, maxChannelGain, maxAcousticGain: 30.0, channelCount: channelConfiguration.MecoFirmwareChannelCount);

                    // Keeps the strictest limit: firmware-channel limits of 12, 9 and 10 give 9.
                    minGainLimit = Math.Min(minGainLimit, gainLimit);
                }
            }
            else
            {
                // When the product channel lists no firmware channels, only firmware channel 0 is
                // used to work out the limit.
                minGainLimit = GetLowFrequencyGainLimit(gainAdjustment, firmwareChannelIndex: 0, mecoControls: mecoControls, 
                    electroAcousticModel: electroAcousticModel, maxChannelGain: maxChannelGain, maxAcousticGain: 30.0, 
                    channelCount: channelConfiguration.MecoFirmwareChannelCount);
            }

            // Set the gain limit on the position of the lowest gain, since that's presumably what aids are going
            // to use at soft input levels. Even though the other linked gains may be higher, they'll be used
            // at higher input levels. To improve audibility at soft inputs, we want to limit the lowest gain
            // to what the aid will use.
            gainAdjustment.Position = Math.Min(gainAdjustment.Position, minGainLimit);
        }

        /// <summary>
        /// Converts the maximum acoustic gain into a digital gain for the given firmware channel,
        /// then turns it into an adjustment position using the dB-per-position step. Math.Ceiling
        /// is passed as the rounding to use.
        /// </summary>
        private static int GetLowFrequencyGainLimit(VirtualFitting.Features.Framework.Adjustments.IAdjustment<int> gainAdjustment, int firmwareChannelIndex, IMecoControls mecoControls,
                IElectroAcousticModel electroAcousticModel, double maxChannelGain, double maxAcousticGain, int channelCount)
        {
            double desiredGainValue = ConvertAcousticGainToDigitalGain(mecoControls, electroAcousticModel, maxAcousticGain, channelCount, firmwareChannelIndex);
            return FindBestPositionBasedOnDesiredGainValue(gainAdjustment, mecoControls.ChangeInDbPerGainPosition, maxChannelGain, desiredGainValue, Math.Ceiling);
        }

        protected override ParameterIdentifier GetSoftGainParameterIdentifier(int presetIndex)
        {
            // For this channel layout the soft gain is the gain at threshold kneepoint 1 for the
            // given preset.
            return TargetMatchParameterIdentifierProvider.GetGainAtThresholdKneepoint1Parameter(presetIndex);
        }
    }
}
