using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public static class ObjectFileExtensions
    {
        /// <summary>
        /// Removes all overlapping data for the given collection of address ranges.
        /// </summary>
        /// <param name="objectFile">The object file for which to remove overlapping address ranges.</param>
        /// <param name="memoryBank">The name of the memory bank to remove address ranges in.</param>
        /// <param name="addressRangesToRemove">A collection of address ranges to remove.</param>
        /// <returns>The removed collection of segment data.</returns>
        public static BufferSegmentCollection RemoveAddressRanges(this IObjectFile objectFile, MemoryIdentifier memoryBank, IEnumerable<AddressRange> addressRangesToRemove)
        {
            BufferSegmentCollection segments = objectFile.BufferSegmentsFor(memoryBank);
            AddressRange[] ranges = addressRangesToRemove.ToArray();

            BufferSegmentCollection removedAddressRanges = segments.Intersection(ranges);

            // The bank is replaced only when something was removed; otherwise it is left untouched
            // and an empty collection is returned.
            if (removedAddressRanges.Any())
            {
                segments = segments.Subtract(ranges);
                objectFile.ReplaceBufferSegments(memoryBank, segments);
            }

            return removedAddressRanges;
        }
    }
}
