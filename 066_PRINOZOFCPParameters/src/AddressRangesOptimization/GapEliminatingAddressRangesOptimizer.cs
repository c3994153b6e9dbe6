/*
 * Passes the range collection to EliminateGaps with a gap threshold that is kept in words and
 * scaled to bytes on each call. A null collection throws.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using System;

namespace PRINOZO.FCP.Parameters.AddressRangesOptimization
{
    public class GapEliminatingAddressRangesOptimizer : IAddressRangesOptimizer
    {
        public const int DefaultMinimumAllowedGapSizeInWords = 65;
        private readonly int _minimumAllowedGapSizeInWords;

        public GapEliminatingAddressRangesOptimizer(int minimumAllowedGapSizeInWords = DefaultMinimumAllowedGapSizeInWords)
        {
	        _minimumAllowedGapSizeInWords = minimumAllowedGapSizeInWords;
        }

		public AddressRangeCollection OptimizeAddressRanges(AddressRangeCollection addressRanges, int wordSizeInBytes = 1)
        {
            if (addressRanges == null)
            {
                throw new ArgumentNullException(nameof(addressRanges));
            }
            // With the default of 65 words and wordSizeInBytes 2, the threshold is 130 bytes.
            return addressRanges.EliminateGaps(_minimumAllowedGapSizeInWords * wordSizeInBytes);
        }
    }
}
