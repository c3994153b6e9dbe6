using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Monaural gestures should be synchronous. This class keeps the given adjustment and its same-side pair position synchronized.
    /// 
    /// If the new position of a change is a same-side composite direction : set the affected adjustment to the same value.
    /// Else if the old position was one and the affected adjustment still holds it : set the affected adjustment to Disabled.
    /// </summary>
    public class MonauralGestureSyncRule : IAdjustmentPositionDependencyRule<UserControlFunction, UserControlFunction>
    {
        private static MonauralGestureSyncRule _common;

        public static MonauralGestureSyncRule Common => ThreadSafe.LazyInit(ref _common, () => new MonauralGestureSyncRule());

        /// <inheritdoc />
        public void Apply(IReadOnlyAdjustment<UserControlFunction> changingAdjustment, PositionChangedEventArgs<UserControlFunction> positionChangeInfo, IAdjustment<UserControlFunction> affectedAdjustment)
        {
            // Moving onto a same-side composite direction copies it to the pair even if the old
            // one was also one.
            if (positionChangeInfo.NewPosition.IsSameSideCompositeDirection())
            {
                affectedAdjustment.Position = positionChangeInfo.NewPosition;
            }
            else if (positionChangeInfo.OldPosition.IsSameSideCompositeDirection() && affectedAdjustment.Position == positionChangeInfo.OldPosition)
            {
                affectedAdjustment.Position = UserControlFunction.Disabled;
            }
        }
    }
}
