/*
 * No-op optimizer that returns the very collection it receives, including null, and ignores the
 * word size.
 */
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Parameters.AddressRangesOptimization
{
    public class NullAddressRangesOptimizer : IAddressRangesOptimizer
    {
        public AddressRangeCollection OptimizeAddressRanges(AddressRangeCollection addressRanges, int wordSizeInBytes = 1)
        {
            return addressRanges;
        }
    }
}
