/*
 * Reacts to a change of step size by rescaling the attenuation limit, then enables only the limit
 * positions that are multiples of the new step size. Apply first moves the limit to the value
 * GetNewAttenuationLimit computes, but only when the limit is enabled and not being deserialized.
 * It then walks every position in the map to reset its Enabled flag.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class AttenuationLimitDependsOnStepSizePositionRule : IAdjustmentPositionDependencyRule<int, int>
    {
        /// <summary>
        /// A shared instance is created lazily. The rule keeps no instance state, so one object can
        /// serve every caller.
        /// </summary>
        public static AttenuationLimitDependsOnStepSizePositionRule Common => ThreadSafe.LazyInit(ref _common, () => new AttenuationLimitDependsOnStepSizePositionRule());
        private static AttenuationLimitDependsOnStepSizePositionRule _common;

        /// <inheritdoc />
        public void Apply(
            IReadOnlyAdjustment<int> changingAdjustment,
            PositionChangedEventArgs<int> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var stepSize = changingAdjustment;
            var attenuationLimit = affectedAdjustment;

            var attenuationLimitPositionMap = attenuationLimit.PositionMap;

            var stepSizePosition = stepSize.Position;
            var attenuationLimitPosition = attenuationLimit.Position;
            // The last ordered position is the bound used to clamp a doubled value.
            var maxPosition = attenuationLimit.PositionMap.OrderedPositions.Last();

            // During deserialization, or while the limit is disabled, the stored position is kept
            // and only the enabled flags below are recomputed.
            if (!positionChangeInfo.IsDeserializing && attenuationLimit.Enabled)
            {
                var expectedPosition = GetNewAttenuationLimit(attenuationLimitPosition, stepSizePosition, maxPosition);
                // The target entry is enabled before the position moves onto it. The loop below
                // then sets its flag again according to the step size.
                attenuationLimitPositionMap[expectedPosition].Enabled = true;
                attenuationLimit.Position = expectedPosition;
            }

            foreach (var position in attenuationLimitPositionMap.OrderedPositions)
            {
                // Example: with step size 2, positions -8, -6 and 0 stay enabled and -7 is
                // disabled.
                var shouldBeEnabled = (position % stepSizePosition) == 0;
                attenuationLimitPositionMap[position].Enabled = shouldBeEnabled;
            }
        }

        /// <summary>
        /// A step size of 2 halves the current position using integer division, so 8 becomes 4. Any
        /// other step size doubles it, so 4 becomes 8. A result whose magnitude exceeds that of
        /// maxPosition is replaced by maxPosition: doubling -10 with a maximum of -16 gives -16.
        /// </summary>
        private static int GetNewAttenuationLimit(int currentPosition, int newStepSize, int maxPosition)
        {
            const int multipler = 2;
            if (newStepSize == 2)
            {
                return currentPosition / multipler;
            }

            var calculatedPosition = currentPosition * multipler;
            if (Math.Abs(calculatedPosition) > Math.Abs(maxPosition))
            {
                calculatedPosition = maxPosition;
            }

            return calculatedPosition;
        }
    }
}
