/*
 * Key that pairs an indicator event with an optional preset index, with value equality so keys
 * holding equal events and indexes match in dictionaries and sets.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators
{
    public class IndicatorKey
    {
        public IndicatorEvent IndicatorType { get; }
        public int? PresetIndex { get; }

        public IndicatorKey(string indicatorType)
            : this(new IndicatorEvent(indicatorType), null)
        {
            IndicatorType = new IndicatorEvent(indicatorType);
        }

        public IndicatorKey(IndicatorEvent indicatorType, int? presetIndex)
        {
            IndicatorType = indicatorType;
            PresetIndex = presetIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is IndicatorKey other && other.PresetIndex == PresetIndex &&
                other.IndicatorType == IndicatorType;
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply by 397 wrap on overflow instead of throwing; a null
            // index or event adds 0.
            unchecked
            {
                return ((PresetIndex?.GetHashCode() ?? 0) * 397) ^ (IndicatorType?.GetHashCode() ?? 0);
            }
        }
    }
}
