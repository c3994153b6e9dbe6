using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class EnableBasedOnBooleanAdjustmentRule<T> : IAdjustmentPositionDependencyRule<bool, T>
    {
        private static EnableBasedOnBooleanAdjustmentRule<T> _common;
        public static EnableBasedOnBooleanAdjustmentRule<T> Common => ThreadSafe.LazyInit(ref _common, () => new EnableBasedOnBooleanAdjustmentRule<T>());

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<T> affectedAdjustment)
        {
            affectedAdjustment.Enabled = positionChangeInfo.NewPosition;
        }
    }
}
