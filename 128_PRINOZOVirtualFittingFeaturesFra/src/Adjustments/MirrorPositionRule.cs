using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// Copies the changing adjustment's position onto the affected one, but only when the affected
    /// map holds it as an enabled position.
    /// </summary>
    public class MirrorPositionRule<TPosition> : IAdjustmentPositionDependencyRule<TPosition, TPosition>
    {
        /// <summary>
        /// This class is immutable and can be shared as an instance. Note that this class does not use MirrorChangesSuppressor dependency.
        /// The changes are still mirrored even when changes suppression is true.
        /// </summary>
        /// <remarks>The reason for this is that in LiVE, MirrorAdjustments are recalculated in accordance with adjustments to ensure that
        /// ProductTypes that do not support the mirror feature can still fallback to factory setting, and ProductTypes that support the mirrot
        /// feature will mirow those instead.
        /// </remarks>
        private static MirrorPositionRule<TPosition>? _common; public static MirrorPositionRule<TPosition> Common =>
            ThreadSafe.LazyInit(ref _common, () => new MirrorPositionRule<TPosition>(null));

        protected IMirrorChangesSuppressor? MirrorChangesSuppressor { get; }

        public MirrorPositionRule(IMirrorChangesSuppressor? mirrorChangesSuppressor = null)
        {
            MirrorChangesSuppressor = mirrorChangesSuppressor;
        }

        public virtual void Apply(IReadOnlyAdjustment<TPosition> changingAdjustment,
                                  PositionChangedEventArgs<TPosition> positionChangeInfo,
                                  IAdjustment<TPosition> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // With no suppressor, as for Common, mirroring always happens. Otherwise nothing is
            // copied while suppression is on.
            if (MirrorChangesSuppressor?.AreMirrorChangesSuppressed ?? false)
            {
                return;
            }

            var changingAdjustmentPosition = changingAdjustment.Position;
            var affectedAdjustmentPosition = affectedAdjustment.Position;
            // Equal positions are skipped, which avoids a redundant set. A null affected position
            // never counts as equal.
            if (affectedAdjustmentPosition?.Equals(changingAdjustmentPosition) == true
                || (!affectedAdjustment.PositionMap.ContainsPosition(changingAdjustmentPosition)
                    || !affectedAdjustment.PositionMap[changingAdjustmentPosition].Enabled))
            {
                return;
            }

            affectedAdjustment.Position = changingAdjustmentPosition;
        }
    }
}
