/*
 * A shared bool rule that keeps two on/off adjustments from both being on: turning the changing
 * one on switches the affected one off.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class MutuallyExclusiveAdjustmentsPositionRule : IAdjustmentPositionDependencyRule<bool, bool>
    {
        /// <summary>
        /// Since this class is immutable it can be shared as an instance.
        /// </summary>
        private static MutuallyExclusiveAdjustmentsPositionRule? _common; public static MutuallyExclusiveAdjustmentsPositionRule Common =>
            ThreadSafe.LazyInit(ref _common, () => new MutuallyExclusiveAdjustmentsPositionRule());

        /// <summary>
        /// The constructor is protected, so instances come from Common or from subclasses.
        /// </summary>
        protected MutuallyExclusiveAdjustmentsPositionRule() {}

        public virtual void Apply(IReadOnlyAdjustment<bool> changingAdjustment,
                                  PositionChangedEventArgs<bool> positionChangeInfo,
                                  IAdjustment<bool> affectedAdjustment)
        {
            // Only a new position of true has an effect, and only if the affected one is on;
            // turning off leaves the other adjustment unchanged.
            if (positionChangeInfo.NewPosition && affectedAdjustment.Position)
            {
                affectedAdjustment.SetPositionEvenIfDisabled(false);
            }
        }
    }
}
