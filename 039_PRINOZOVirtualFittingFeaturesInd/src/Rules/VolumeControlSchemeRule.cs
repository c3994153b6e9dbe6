/*
 * Applies the selected volume control scheme to the volume control indicators, using a private
 * increase and a private decrease indicator alongside the visible ones. When deserializing, the
 * visible indicators for the scheme are switched on and synced with the private ones; VCSteps
 * follows the private increase indicator in Scheme1, and VCIncrease and VCDecrease follow their
 * private counterparts otherwise. In all other calls, every volume control indicator is reset to
 * the default tone level, DefaultFrequency, and enabled. Both paths then switch off the indicators
 * the scheme does not use and set the styles for that scheme.
 */
using System.Linq;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public static class VolumeControlSchemeRule
    {
        /// <summary>
        /// Frequency written to every volume control indicator when a call is not deserializing.
        /// </summary>
        internal const int DefaultFrequency = 1000;

        public static void Apply(bool isDeserializing, IIndicatorsFeature indicatorsFeature, IIndicator privateVCIncreaseIndicator, IIndicator privateVCDecreaseIndicator, IVolumeControlFeature volumeControlFeature)
        {
            if (isDeserializing)
            {
                if (indicatorsFeature.VolumeControlSchemeAdjustment.Position == IndicatorVolumeControlScheme.Scheme1)
                {
                    indicatorsFeature.Indicators[IndicatorEvent.VCSteps].SetEnabledAdjustmentPositionAndState(true, false);
                    // Scheme1 has a single steps indicator, so only the private increase indicator
                    // is mirrored into it.
                    MirrorIndicators(privateVCIncreaseIndicator, indicatorsFeature.Indicators[IndicatorEvent.VCSteps]);
                }
                else
                {
                    indicatorsFeature.Indicators[IndicatorEvent.VCIncrease].SetEnabledAdjustmentPositionAndState(true, false);
                    MirrorIndicators(privateVCIncreaseIndicator, indicatorsFeature.Indicators[IndicatorEvent.VCIncrease]);
                    indicatorsFeature.Indicators[IndicatorEvent.VCDecrease].SetEnabledAdjustmentPositionAndState(true, false);
                    MirrorIndicators(privateVCDecreaseIndicator, indicatorsFeature.Indicators[IndicatorEvent.VCDecrease]);
                }
            }
            else
            {
                // One default level, taken from the private decrease indicator, is applied to all
                // volume control indicators.
                var defaultToneLevel = indicatorsFeature.GetDefaultLevels(privateVCDecreaseIndicator).ToneLevel;
                foreach (var indicator in indicatorsFeature.Indicators.Where(x => x.Key.IsVolumeControlIndicator).Select(x => x.Value))
                {
                    // Each indicator is switched on before its positions are reset, including
                    // those the scheme block below switches off again.
                    indicator.SetEnabledAdjustmentPositionAndState(true, false);

                    indicator.Level.Position = defaultToneLevel;
                    indicator.Frequency.Position = DefaultFrequency;
                    indicator.Enabled.Position = true;
                }
            }

            // This block runs after both paths above.
            if (indicatorsFeature.VolumeControlSchemeAdjustment.Position == IndicatorVolumeControlScheme.Scheme1)
            {
                indicatorsFeature.Indicators[IndicatorEvent.VCIncrease].SetEnabledAdjustmentPositionAndState(false, false);
                indicatorsFeature.Indicators[IndicatorEvent.VCDecrease].SetEnabledAdjustmentPositionAndState(false, false);
                privateVCIncreaseIndicator.IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme1;
                privateVCDecreaseIndicator.IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme1;
                indicatorsFeature.Indicators[IndicatorEvent.VCMax].IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme1;
                indicatorsFeature.Indicators[IndicatorEvent.VCMin].IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme1;
                indicatorsFeature.Indicators[IndicatorEvent.VCProgrammed].IndicatorStyle.Position = IndicatorStyle.Tone;
            }
            else
            {
                indicatorsFeature.Indicators[IndicatorEvent.VCSteps].SetEnabledAdjustmentPositionAndState(false, false);
                indicatorsFeature.Indicators[IndicatorEvent.VCMax].IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme2;
                indicatorsFeature.Indicators[IndicatorEvent.VCMin].IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme2;
                privateVCIncreaseIndicator.IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme2;
                privateVCDecreaseIndicator.IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme2;
                // Example: NumberOfUsableStepsUpward 0 gives ToneWithPostCue; 3 gives Tone.
                indicatorsFeature.Indicators[IndicatorEvent.VCProgrammed].IndicatorStyle.Position = volumeControlFeature.NumberOfUsableStepsUpward == 0 ? IndicatorStyle.ToneWithPostCue : IndicatorStyle.Tone;
            }
        }

        /// <summary>
        /// Syncs five adjustments one by one; any pair with a null side, such as a missing
        /// PreCueEnabled, is skipped.
        /// </summary>
        private static void MirrorIndicators(IIndicator fromIndicator, IIndicator toIndicator)
        {
            MirrorAdjustment(fromIndicator.Level, toIndicator.Level);
            MirrorAdjustment(fromIndicator.Frequency, toIndicator.Frequency);
            MirrorAdjustment(fromIndicator.Enabled, toIndicator.Enabled);
            MirrorAdjustment(fromIndicator.IndicatorStyle, toIndicator.IndicatorStyle);
            MirrorAdjustment(fromIndicator.PreCueEnabled, toIndicator.PreCueEnabled);
        }

        /// <summary>
        /// The source value wins if the target accepts it; otherwise the source takes the target's
        /// position, so both end up equal. Example: a private level of 80 that the visible
        /// indicator rejects is replaced by the visible level.
        /// </summary>
        private static void MirrorAdjustment<T>(IAdjustment<T> fromAdjustment, IAdjustment<T> toAdjustment)
        {
            if (fromAdjustment == null || toAdjustment == null)
                return;

            if (!toAdjustment.TrySetPosition(fromAdjustment.Position))
                fromAdjustment.Position = toAdjustment.Position;
        }
    }
}
