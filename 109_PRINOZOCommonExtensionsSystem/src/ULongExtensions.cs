using System.Numerics;

namespace PRINOZO.Common.Extensions.System
{
    public static class ULongExtensions
    {
        /// <summary>
        /// The index of the one bit set, e.g. 2048 gives 11; null unless exactly one bit is set.
        /// </summary>
        public static int? GetSingleNonZeroBitIndex(this ulong value)
        {
            return BitOperations.PopCount(value) == 1 ? BitOperations.TrailingZeroCount(value) : (int?)null;
        }
    }
}
