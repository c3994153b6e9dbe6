/*
 * Keeps reserve gain and attenuation limit positions consistent with the volume control step size
 * of an IVolumeControlFeature. Translate methods convert a current value when the step size
 * switches between the small (2) and large (4) sizes by halving or doubling it; the
 * GetClosestValid methods round a desired value toward zero to a multiple of the step and clamp
 * it; the Setup methods enable only positions valid for a step size, moving the current position
 * first if it would become disabled.
 */
using System.Linq;

using PRINOZO.Common.Extensions.System;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class ReserveGainAndAttenuationLimitHelper : IReserveGainAndAttenuationLimitHelper
    {
        private const int MaximumReserveGainPosition = 12;

        protected readonly IVolumeControlFeature _volumeControlFeature;

        public int SmallStepSize => 2;
        public int LargeStepSize => 4;
        public int StepSizeDifference => LargeStepSize - SmallStepSize;

        public ReserveGainAndAttenuationLimitHelper(IVolumeControlFeature volumeControlFeature)
        {
            _volumeControlFeature = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
        }

        public virtual int GetMaxAllowableReserveGainPositionForStepSize(int stepSize)
        {
            return MaximumReserveGainPosition;
        }

        public virtual int TranslateCurrentReserveGainForStepSize(int oldStepSize, int newStepSize)
        {
            int currentReserveGain = _volumeControlFeature.ReserveGain.Position;
            int currentReserveGainForNewStepSize = 0;

            // Example: a reserve gain of 6 becomes 3 when moving to step 2, or 12 (clamped to the
            // map's largest position) when moving to step 4; any new step other than the small one
            // takes the doubling branch.
            if (oldStepSize == newStepSize)
            {
                currentReserveGainForNewStepSize = currentReserveGain;
            }
            else if (newStepSize == SmallStepSize)
            {
                currentReserveGainForNewStepSize = currentReserveGain / StepSizeDifference;
            }
            else
            {
                currentReserveGainForNewStepSize = currentReserveGain * StepSizeDifference;
                var maximumReserveGainAllowedInMap = _volumeControlFeature.ReserveGain.PositionMap.OrderedPositions.Max();
                if (currentReserveGainForNewStepSize > maximumReserveGainAllowedInMap)
                {
                    currentReserveGainForNewStepSize = maximumReserveGainAllowedInMap;
                }
            }
            // This check runs after the map clamp, so a value inside the map can still be replaced
            // by the feature's global-response limit.
            currentReserveGainForNewStepSize = EnsureReserveGainIsWithinLimits(currentReserveGainForNewStepSize, newStepSize);

            return currentReserveGainForNewStepSize;
        }

        public virtual int GetClosestValidReserveGainForStepSize(int desiredReserveGain, int stepSize)
        {
            int minimumReserveGain = 0;

            int maximumReserveGain = MaximumReserveGainPosition;
            maximumReserveGain = maximumReserveGain % stepSize == 0 ? maximumReserveGain : maximumReserveGain - maximumReserveGain % stepSize;
            // The C# remainder keeps the dividend's sign, so this rounds toward zero: 7 with step
            // 4 becomes 4, and -3 with step 2 becomes -2, which the check below raises to 0.
            desiredReserveGain = desiredReserveGain % stepSize == 0 ? desiredReserveGain : desiredReserveGain - desiredReserveGain % stepSize;

            if (desiredReserveGain < minimumReserveGain)
            {
                desiredReserveGain = 0;
            }

            if (desiredReserveGain > maximumReserveGain)
            {
                desiredReserveGain = maximumReserveGain;
            }

            return desiredReserveGain;
        }

        public virtual int GetClosestValidAttenuationLimitForStepSize(int desiredAttenuationLimit, int stepSize)
        {
            // If the feature has no attenuation limit, both bounds are null; comparisons with null
            // are false, so the desired value comes back only rounded and the Value reads below
            // are never reached.
            int? attenuationLimitMinimum = _volumeControlFeature.AttenuationLimit?.PositionMap.OrderedPositions.Min();
            int? attenuationLimitMinimumRemainder = (attenuationLimitMinimum % stepSize);
            attenuationLimitMinimum =
                attenuationLimitMinimumRemainder == 0
                    ? attenuationLimitMinimum
                    : attenuationLimitMinimum - attenuationLimitMinimumRemainder;

            int? attenuationLimitMaximum = _volumeControlFeature.AttenuationLimit?.PositionMap.OrderedPositions.Max();
            int? attenuationLimitMaximumRemainder = (attenuationLimitMaximum % stepSize);
            // The maximum adds its remainder instead of subtracting it: -2 with step 4 has
            // remainder -2 and becomes -4, while a multiple of the step is unchanged.
            attenuationLimitMaximum =
                attenuationLimitMaximumRemainder == 0
                    ? attenuationLimitMaximum
                    : attenuationLimitMaximum + attenuationLimitMaximumRemainder;

            desiredAttenuationLimit = desiredAttenuationLimit % stepSize == 0 ? desiredAttenuationLimit : desiredAttenuationLimit - desiredAttenuationLimit % stepSize;
            if (desiredAttenuationLimit < attenuationLimitMinimum)
            {
                desiredAttenuationLimit = attenuationLimitMinimum.Value;
            }

            if (desiredAttenuationLimit > attenuationLimitMaximum)
            {
                desiredAttenuationLimit = attenuationLimitMaximum.Value;
            }

            return desiredAttenuationLimit;
        }

        /// <summary>
        /// Base rule: a reserve gain above the feature's largest position that leaves the global
        /// response unaffected is reset to 0, not clamped; with that limit at 8, a translated 12
        /// becomes 0.
        /// </summary>
        protected virtual int EnsureReserveGainIsWithinLimits(int desiredReserveGain, int stepSize)
        {
            int returnedDesiredReserveGain = desiredReserveGain;
            if (desiredReserveGain > _volumeControlFeature.MaximumReserveGainPositionNotAffectingGlobalResponse)
            {
                returnedDesiredReserveGain = 0;
            }

            return returnedDesiredReserveGain;
        }

        public virtual int TranslateCurrentAttenuationLimitForStepSize(int oldStepSize, int newStepSize)
        {
            if (_volumeControlFeature.AttenuationLimit is null)
            {
                return 0;
            }

            int currentAttenuationLimit = _volumeControlFeature.AttenuationLimit.Position;

            if (oldStepSize == newStepSize)
            {
                return currentAttenuationLimit;
            }

            if (newStepSize == SmallStepSize)
            {
                return currentAttenuationLimit / StepSizeDifference;
            }

            // Doubles for the large step and clamps by magnitude to the map's last ordered
            // position: -8 becomes -16, replaced by that last position if its absolute value is
            // below 16.
            int currentAttenuationLimitForNewStepSize = currentAttenuationLimit * StepSizeDifference;
            var maximumAttenuationLimitAllowedInMap = _volumeControlFeature.AttenuationLimit.PositionMap.OrderedPositions.Last();
            if (System.Math.Abs(currentAttenuationLimitForNewStepSize) > System.Math.Abs(maximumAttenuationLimitAllowedInMap))
            {
                currentAttenuationLimitForNewStepSize = maximumAttenuationLimitAllowedInMap;
            }

            return currentAttenuationLimitForNewStepSize;
        }

        public virtual void SetupPositionMapForReserveGainBasedOnStepSize(int stepSize)
        {
            int maximumAllowableReserveGainPosition = GetMaxAllowableReserveGainPositionForStepSize(stepSize);
            foreach (int presetPosition in _volumeControlFeature.ReserveGain.PositionMap.OrderedPositions)
            {
                // A position is enabled only if it is a multiple of the step and not above the
                // per-step ceiling; e.g. step 4 over positions 0, 2, ..., 12 enables 0, 4, 8 and
                // 12.
                bool allowablePosition = (presetPosition % stepSize == 0) && !(presetPosition > maximumAllowableReserveGainPosition);

                // The current position is moved before its own entry is disabled, through
                // SetPositionEvenIfDisabled since the target may not be enabled yet in this pass;
                // e.g. current 6 with step 4 moves to 4.
                if ((_volumeControlFeature.ReserveGain.Position == presetPosition) && !allowablePosition)
                {
                    _volumeControlFeature.ReserveGain.SetPositionEvenIfDisabled(
                        GetClosestValidReserveGainForStepSize(presetPosition, stepSize)
                    );
                }

                _volumeControlFeature.ReserveGain.PositionMap[presetPosition].Enabled = allowablePosition;
            }
        }

        public virtual void SetupPositionMapForAttenuationLimitBasedOnStepSize(int stepSize)
        {
            if (_volumeControlFeature.AttenuationLimit is not null)
            {
                foreach (int presetPosition in _volumeControlFeature.AttenuationLimit.PositionMap.OrderedPositions)
                {
                    bool allowablePosition = (presetPosition % stepSize == 0);

                    if ((_volumeControlFeature.AttenuationLimit.Position == presetPosition) && !allowablePosition)
                    {
                        _volumeControlFeature.AttenuationLimit.SetPositionEvenIfDisabled(
                            GetClosestValidAttenuationLimitForStepSize(presetPosition, stepSize)
                        );
                    }

                    _volumeControlFeature.AttenuationLimit.PositionMap[presetPosition].Enabled = allowablePosition;
                }
            }
        }
    }
}
