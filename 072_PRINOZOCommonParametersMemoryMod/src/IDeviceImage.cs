using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// Represents a device image that is not mutable.
    /// </summary>
    public interface IDeviceImage
    {
        /// <summary>
        /// Gets the collections of data segments by memory ID.
        /// </summary>
        /// <value>The data.</value>
        IReadOnlyDictionary<MemoryIdentifier, BufferSegmentCollection> Data { get; }

        /// <summary>
        /// Gets the collection of BufferSegments for a given memory bank
        /// </summary>
        /// <param name="memoryBank">The memory bank of interest</param>
        /// <returns>A sorted by position collection of segments</returns>
        public BufferSegmentCollection BufferSegmentsFor(MemoryIdentifier memoryBank);
    }
}
