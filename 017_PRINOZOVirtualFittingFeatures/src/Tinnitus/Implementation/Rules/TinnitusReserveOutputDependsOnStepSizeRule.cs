/*
 * When the tinnitus step size changes, rescales the reserve output position to the new step. It
 * then enables only the reserve positions that are multiples of the new step size. The rescale is
 * skipped while deserializing or when the reserve adjustment is disabled, but the re-enabling pass
 * always runs.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class TinnitusReserveOutputDependsOnStepSizeRule : IAdjustmentPositionDependencyRule<int, int>
    {
        protected const int SmallStepSize = 2;
        protected const int LargeStepSize = 4;
        protected const int StepSizeDifference = 2;

        private static TinnitusReserveOutputDependsOnStepSizeRule _common;
        public static TinnitusReserveOutputDependsOnStepSizeRule Common
        {
            get { return ThreadSafe.LazyInit(ref _common, () => new TinnitusReserveOutputDependsOnStepSizeRule()); }
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));

            IReadOnlyAdjustment<int> changing = changingAdjustment;
            IAdjustment<int> affected = affectedAdjustment;

            IPositionMap<int> affectedPositions = affected.PositionMap;
            int newStepSize = changing.Position;
            int curReservePosition = affected.Position;
            // LINQ Max throws if the map has no positions.
            int maxPosition = affected.PositionMap.OrderedPositions.Max();

            if (!positionChangeInfo.IsDeserializing)
            {
                if (affected.Enabled)
                {
                    var newReservePosition = GetNewReserveGainPosition(curReservePosition, newStepSize, maxPosition);
                    // The target is enabled before it is assigned, because the old step size may
                    // have disabled it. The loop below then sets each position's enabled flag to
                    // match the new step.
                    affectedPositions[newReservePosition].Enabled = true;
                    affected.Position = newReservePosition;
                }
            }

            // The step size must be non-zero, or the modulo throws. With step 4 and positions 0 to
            // 12, only 0, 4, 8 and 12 remain enabled.
            foreach (var availablePosition in affectedPositions.OrderedPositions)
            {
                bool divisible = availablePosition % newStepSize == 0;
                affectedPositions[availablePosition].Enabled = divisible;
            }
        }

        /// <summary>
        /// Step 2 halves the current position, for example 8 becomes 4. Any other step doubles it
        /// and caps the result at the map's maximum, for example 6 becomes 12, or 10 if the maximum
        /// is 10.
        /// </summary>
        private static int GetNewReserveGainPosition(int currentPosition, int newStepSize, int maxPosition)
        {
            int newReservePosition = 0;

            if (newStepSize == SmallStepSize)
            {
                newReservePosition = currentPosition / StepSizeDifference;
            }
            else
            {
                newReservePosition = currentPosition * StepSizeDifference;
                if (newReservePosition > maxPosition)
                {
                    newReservePosition = maxPosition;
                }
            }

            return newReservePosition;
        }

    }
}
