/*
 * Alters the generic reserve gain rules: an over-limit reserve gain is clamped rather than reset
 * to 0, and the attenuation limit is derived from the reserve gain as that value minus 20, with
 * valid limits bounded by the reserve gain map's range shifted by the same 20.
 */
using System;
using System.Linq;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class TuringReserveGainAndAttenuationLimitHelper : ReserveGainAndAttenuationLimitHelper
    {
        public TuringReserveGainAndAttenuationLimitHelper(IVolumeControlFeature volumeControlFeature)
            : base(volumeControlFeature)
        {
        }

        protected override int EnsureReserveGainIsWithinLimits(int desiredReserveGain, int stepSize)
        {
            int maximumReserveGain = _volumeControlFeature.MaximumReserveGainPositionNotAffectingGlobalResponse;
            if (desiredReserveGain > maximumReserveGain)
            {
                // Example: a limit of 10 with step 4 leaves remainder 2, giving 8, so a desired 12
                // becomes 8; a limit already divisible by the step is used as is.
                maximumReserveGain = maximumReserveGain % stepSize == 0 ? maximumReserveGain : maximumReserveGain - 2;
                return Math.Min(desiredReserveGain, maximumReserveGain);
            }
            else
            {
                return desiredReserveGain;
            }
        }

        public override int TranslateCurrentAttenuationLimitForStepSize(int oldStepSize, int newStepSize)
        {
            if (oldStepSize != newStepSize)
            {
                // Goes through the translated reserve gain, including this class's clamping,
                // before applying the offset.
                var currentReserveGainForNewStep = TranslateCurrentReserveGainForStepSize(oldStepSize, newStepSize);
                return currentReserveGainForNewStep - 20;
            }
            return _volumeControlFeature.ReserveGain.Position - 20;
        }

        public override int GetClosestValidAttenuationLimitForStepSize(int desiredAttenuationLimit, int stepSize)
        {
            // Without a reserve gain adjustment both bounds are null and neither clamp fires.
            var attenuationLimitMinimum = _volumeControlFeature.ReserveGain?.PositionMap.OrderedPositions.Min() - 20;
            var attenuationLimitMaximum = _volumeControlFeature.ReserveGain?.PositionMap.OrderedPositions.Max() - 20;

            if (desiredAttenuationLimit < attenuationLimitMinimum)
            {
                return attenuationLimitMinimum.Value;
            }

            if (desiredAttenuationLimit > attenuationLimitMaximum)
            {
                return attenuationLimitMaximum.Value;
            }

            // Rounding comes after clamping and adds the remainder, which for negatives moves away
            // from zero: -14 with step 4 has remainder -2 and becomes -16.
            var moduloStepSize = (desiredAttenuationLimit % stepSize);
            if (moduloStepSize != 0)
            {
                return desiredAttenuationLimit + moduloStepSize;
            }

            return desiredAttenuationLimit;
        }
    }
}
