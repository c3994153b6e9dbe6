/*
 * Contract for producing an optimized address range collection from a given one, with the word
 * size in bytes defaulting to 1.
 */
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Parameters.AddressRangesOptimization
{
    public interface IAddressRangesOptimizer
    {
        AddressRangeCollection OptimizeAddressRanges(AddressRangeCollection addressRanges, int wordSizeInBytes = 1);
    }
}
