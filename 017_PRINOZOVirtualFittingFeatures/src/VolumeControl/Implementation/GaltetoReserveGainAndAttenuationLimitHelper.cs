/*
 * Alters the generic reserve gain and attenuation limit rules: the small step size gets a lower
 * reserve gain ceiling that depends on whether the feature follows digital rotary rules, a reserve
 * gain of 4 is kept when switching to the small step, and the attenuation limit translates to 0.
 */
using PRINOZO.Common.Extensions.System;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class GaltetoReserveGainAndAttenuationLimitHelper : ReserveGainAndAttenuationLimitHelper
    {
        public GaltetoReserveGainAndAttenuationLimitHelper(IVolumeControlFeature volumeControlFeature)
            : base(volumeControlFeature)
        {
        }

        public override int GetMaxAllowableReserveGainPositionForStepSize(int stepSize)
        {
            int maximumReserveGainForSmallStepSizeWithDigitalRotaryRules = 8;
            int maximumReserveGainForSmallStepSizeWithoutDigitalRotaryRules = 6;

            // Only the small step size (2) gets these ceilings; any other step size uses the base
            // ceiling of 12.
            if (stepSize == SmallStepSize)
            {
                if (!_volumeControlFeature.ShouldFollowDigitalRotaryRules)
                {
                    return maximumReserveGainForSmallStepSizeWithoutDigitalRotaryRules;
                }
                else
                {
                    return maximumReserveGainForSmallStepSizeWithDigitalRotaryRules;
                }
            }
            else
            {
                return base.GetMaxAllowableReserveGainPositionForStepSize(stepSize);
            }
        }

        public override int TranslateCurrentReserveGainForStepSize(int oldStepSize, int newStepSize)
        {
            int currentReserveGainForNewStepSize = base.TranslateCurrentReserveGainForStepSize(oldStepSize, newStepSize);

            // The base result is replaced only when the new step is the small one and the current
            // reserve gain is exactly 4; e.g. going from step 4 to 2 the base would halve 4 to 2,
            // but 4 is returned.
            if (newStepSize == SmallStepSize)
            {
                int currentReserveGain = _volumeControlFeature.ReserveGain.Position;
                if (currentReserveGain == 4)
                {
                    currentReserveGainForNewStepSize = currentReserveGain;
                }
            }

            return currentReserveGainForNewStepSize;
        }

        public override int TranslateCurrentAttenuationLimitForStepSize(int oldStepSize, int newStepSize)
        {
            return 0;
        }
    }
}
