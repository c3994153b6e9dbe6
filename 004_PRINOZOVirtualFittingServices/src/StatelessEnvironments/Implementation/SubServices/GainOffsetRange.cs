/*
 * Holds a frequency span in hertz with a gain offset in decibels and tests whether a frequency
 * lies inside the span.
 */
namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    public class GainOffsetRange
    {
        public int StartingRangeInHz { get; }
        public int EndingRangeInHz { get; }
        public int OffsetAmountInDb { get; }

        public GainOffsetRange(int startingRangeInHz, int endingRangeInHz, int offsetAmountInDb)
        {
            StartingRangeInHz = startingRangeInHz;
            EndingRangeInHz = endingRangeInHz;
            OffsetAmountInDb = offsetAmountInDb;
        }

        public bool IsFrequencyIncluded(int frequency)
        {
            // Both ends are inclusive. For a 1000 to 2000 Hz range, 1000 and 2000 are included and
            // 2001 is not. If the start is above the end, no frequency is included.
            return StartingRangeInHz <= frequency && !(EndingRangeInHz < frequency);
        }
    }
}
