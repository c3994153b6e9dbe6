namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class CollectionPositionChangedEventArgs<TPosition> : PositionChangedEventArgs<TPosition>
    {
        public CollectionPositionChangedEventArgs(IIndexedAdjustment adjustment, TPosition oldPosition, TPosition newPosition, int adjustmentIndex, bool isDeserializing = false)
            : base(oldPosition, newPosition, isDeserializing)
        {
            Adjustment = adjustment;
            AdjustmentIndex = adjustmentIndex;
        }

        public IIndexedAdjustment Adjustment { get; }

        public int AdjustmentIndex { get; }
    }
}
