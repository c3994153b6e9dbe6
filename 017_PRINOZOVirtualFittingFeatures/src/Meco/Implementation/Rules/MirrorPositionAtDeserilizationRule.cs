/*
 * Copies the changing adjustment's current position onto the affected adjustment, but only when
 * the change is flagged as part of deserialization; otherwise the rule does nothing. One shared
 * instance per TPosition is created lazily through Common.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    public class MirrorPositionAtDeserilizationRule<TPosition> : IAdjustmentPositionDependencyRule<TPosition, TPosition>
    {
        private static MirrorPositionAtDeserilizationRule<TPosition> _common;

        public static MirrorPositionAtDeserilizationRule<TPosition> Common
            => ThreadSafe.LazyInit(ref _common, () => new MirrorPositionAtDeserilizationRule<TPosition>());

        public void Apply(IReadOnlyAdjustment<TPosition> changingAdjustment,
            PositionChangedEventArgs<TPosition> positionChangeInfo,
            IAdjustment<TPosition> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (!positionChangeInfo.IsDeserializing)
            {
                return;
            }

            // The copied value is the changing adjustment's Position, not NewPosition from the
            // event arguments.
            var newPosition = changingAdjustment.Position;
            affectedAdjustment.Position = newPosition;
        }
    }
}
