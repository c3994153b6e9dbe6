/*
 * Checks whether the position one step above or below an indexed adjustment's current index exists
 * and is enabled.
 */
namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public static class IndexedAdjustmentExtensions
    {
        public static bool HasHigherEnabledPosition<T>(this IIndexedAdjustment<T> adjustment)
        {
            var index = adjustment.PositionIndex;
            // Example: with three ordered positions and index 2, the test 3 > 3 fails, so there is
            // no higher position.
            return adjustment.PositionMap.OrderedPositions.Count > index + 1
                   && adjustment.PositionMap.OrderedPositionItems[index + 1].Enabled;
        }

        public static bool HasLowerEnabledPosition<T>(this IIndexedAdjustment<T> adjustment)
        {
            var index = adjustment.PositionIndex;
            return index > 0 && adjustment.PositionMap.OrderedPositionItems[index - 1].Enabled;
        }
    }
}
