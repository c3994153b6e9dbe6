/*
 * Reacts to a move of a compression-limiting gain adjustment by shifting the moderate and loud
 * unconstrained adjustments the same number of steps, so their offsets to it are kept. The
 * moderate target is only raised to the lowest position in the limiting adjustment's map. The loud
 * target is held within the enabled range of the loud map. The limiting adjustment is set first,
 * then the moderate one, then the loud one.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    public class MoveAllGainsRule : IAdjustmentPositionDependencyRule<int, int>
    {
        private readonly IAdjustment<int> _unconstrainedModerateAdjustment;
        private readonly IAdjustment<int> _unconstrainedLoudAdjustment;

        public MoveAllGainsRule(IAdjustment<int> unconstrainedModerateAdjustment, IAdjustment<int> unconstrainedLoudAdjustment)
        {
            _unconstrainedModerateAdjustment = unconstrainedModerateAdjustment.ThrowIfNull(nameof(unconstrainedModerateAdjustment));
            _unconstrainedLoudAdjustment = unconstrainedLoudAdjustment.ThrowIfNull(nameof(unconstrainedLoudAdjustment));
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, 
            PositionChangedEventArgs<int> positionChangeInfo, 
            IAdjustment<int> affectedAdjustment)
        {
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));

            var compressionLimitingAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            var newPosition = positionChangeInfo.NewPosition;
            // Nothing changes when the limiting adjustment already sits at the new position.
            if (compressionLimitingAdjustment.Position == newPosition)
                return;

            // Need to preserve decibel difference between Q2 EZ GAIN and UnConstrainedCR + Unconstrained CR gains.
            var compressionLimitingAdjustmentOriginalDecibalPosition = positionChangeInfo.NewPosition - positionChangeInfo.OldPosition;
            // The step comes from the event's old and new positions, not from the limiting
            // adjustment's current position; with old 4 and new 7, a moderate position of 10
            // becomes 13 and a loud position of 12 becomes 15 before clamping.
            var newModeratePosition = _unconstrainedModerateAdjustment.Position + compressionLimitingAdjustmentOriginalDecibalPosition;
            var newLoudPosition = _unconstrainedLoudAdjustment.Position + compressionLimitingAdjustmentOriginalDecibalPosition;

            // The moderate lower bound is the first ordered position of the limiting adjustment's
            // map, whether enabled or not, and the moderate target gets no upper clamp.
            var minBoundary = compressionLimitingAdjustment.PositionMap.OrderedPositions.First();
            var minLoudBoundary = _unconstrainedLoudAdjustment.PositionMap.FindMinEnabledPosition();
            var maxLoudBoundary = _unconstrainedLoudAdjustment.PositionMap.FindMaxEnabledPosition();

            if (newModeratePosition < minBoundary)
                newModeratePosition = minBoundary;

            // The loud target is clamped to the lowest and highest enabled positions of its own
            // map.
            if (newLoudPosition < minLoudBoundary)
                newLoudPosition = minLoudBoundary;

            if (newLoudPosition > maxLoudBoundary)
                newLoudPosition = maxLoudBoundary;

            compressionLimitingAdjustment.Position = newPosition;

            _unconstrainedModerateAdjustment.Position = newModeratePosition;
            _unconstrainedLoudAdjustment.Position = newLoudPosition;
        }
    }
}
