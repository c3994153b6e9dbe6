/*
 * Sets which positions of one side's digital volume control range are enabled, based on a boolean
 * setting. When the setting is true, a position stays enabled only if the same value also appears
 * among the positions of the other side's range, which is supplied at construction. When it is
 * false, every position is enabled. Neither branch changes the current position, only the Enabled
 * flag of each map entry.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class DigitalVolumeControlRangeDependsOnFunctionsLikeDigitalRotaryPositionRule : IAdjustmentPositionDependencyRule<bool, int>
    {
        /// <inheritdoc />
        public void Apply(
            IReadOnlyAdjustment<bool> changingAdjustment,
            PositionChangedEventArgs<bool> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var shouldAidFunctionLikeDigitalRotary = changingAdjustment.Position;
            var digitalVolumeControlRange = affectedAdjustment;
            if (shouldAidFunctionLikeDigitalRotary)
            {
                // if they're linked, the other side range is going to push its stuff to this side
                // all we need to do is look for the number that match and tell the position indexes stuff that they're available
                var otherSideDigitalVolumeControlRange = _otherSideDigitalRange;
                foreach (var orderedKvp in digitalVolumeControlRange.PositionMap.ToOrderedEnumerable())
                {
                    // Membership is checked by key against the other side's ordered positions. For
                    // example, if the other side lists 6, 12 and 18, position 9 here is disabled
                    // and 12 stays enabled.
                    orderedKvp.Value.Enabled = otherSideDigitalVolumeControlRange.PositionMap.OrderedPositions.Contains(orderedKvp.Key);
                }
            }
            else
            {
                foreach (var orderedKvp in digitalVolumeControlRange.PositionMap.ToOrderedEnumerable())
                {
                    // With the setting off no position is restricted, which also undoes any
                    // restriction the other branch set earlier.
                    orderedKvp.Value.Enabled = true;
                }
            }
        }

        public DigitalVolumeControlRangeDependsOnFunctionsLikeDigitalRotaryPositionRule(IReadOnlyAdjustment<int> otherSideDigitalRange)
        {
            _otherSideDigitalRange = otherSideDigitalRange.ThrowIfNull(nameof(otherSideDigitalRange));
        }

        private readonly IReadOnlyAdjustment<int> _otherSideDigitalRange;
    }
}
