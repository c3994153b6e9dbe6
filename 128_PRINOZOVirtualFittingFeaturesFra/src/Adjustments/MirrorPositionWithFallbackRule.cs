/*
 * A rule that copies the changing adjustment's position onto the affected one. When the affected
 * map has no such position, it sets a fixed fallback position instead.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class MirrorPositionWithFallbackRule<TPosition> :
        IAdjustmentPositionDependencyRule<TPosition, TPosition>
    {
        private readonly TPosition _fallbackPosition;

        public MirrorPositionWithFallbackRule(TPosition fallbackPosition)
        {
            _fallbackPosition = fallbackPosition;
        }

        public virtual void Apply(IReadOnlyAdjustment<TPosition> changingAdjustment,
                                  PositionChangedEventArgs<TPosition> positionChangeInfo,
                                  IAdjustment<TPosition> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var changingAdjustmentPosition = changingAdjustment.Position;
            var affectedAdjustmentPosition = affectedAdjustment.Position;

            // Equal positions return without writing. A null affected position makes ?. yield
            // null, so the rule goes on to the checks below.
            if (affectedAdjustmentPosition?.Equals(changingAdjustmentPosition) == true)
            {
                return;
            }

            // Unlike MirrorPositionRule, this check ignores whether that position is enabled in
            // the map.
            if (affectedAdjustment.PositionMap.ContainsPosition(changingAdjustmentPosition))
            {
                affectedAdjustment.Position = changingAdjustmentPosition;
                return;
            }

            affectedAdjustment.Position = _fallbackPosition;
        }
    }
}
