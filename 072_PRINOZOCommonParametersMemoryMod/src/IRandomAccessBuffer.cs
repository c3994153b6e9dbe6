using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// Represents the fundamental operations necessary in order to combine sub-buffers into a larger memory organization.
    /// </summary>
    public interface IRandomAccessBuffer
    {
        /// <summary>
        /// Gets the byte count.
        /// </summary>
        /// <value>The total number in byte count.</value>
        int ByteCount { get; }

        /// <summary>
        /// Reads the specified contiguous region within an addressable space.
        /// </summary>
        /// <param name="rangeToRead">The single, discontiguous address range to read.</param>
        byte[] Read(AddressRange rangeToRead);

        /// <summary>
        /// Reads the specified collection of address spaces that may be spread in a staggered fashion within an addressable space.
        /// </summary>
        /// <param name="rangesToRead">The collection of discontiguos address ranges to read.</param>
        byte[] Read(IEnumerable<AddressRange> rangesToRead);

        /// <summary>
        /// Reads the entirety off the addressable buffer starting at the begining of the bit buffer (not one bit behind like the DataStore to an IntPtr)
        /// </summary>
        /// <param name="startByteIndex">The zero-based start byte index.</param>
        byte[] ReadToEnd(int startByteIndex = 0);

        /// <summary>
        /// Writes raw data to the memory buffer
        /// </summary>
        /// <param name="data">an array of data to be transfered</param>
        /// <param name="destinationByteOffset">Where to start in the memory buffer</param>
        /// <param name="sourceOffset">where to start in the source data</param>
        /// <param name="sourceLength">length of the data to transfer</param>
        void SetBytes(byte[] data, int destinationByteOffset = 0, int sourceOffset = 0, int sourceLength = -1);

        /// <summary>
        /// Writes byte segments into the bit buffer, overwriting the data in place.
        /// </summary>
        /// <param name="segmentsToCopy">The progenitorial segments whose byte contents should be transferred.</param>
        void SetData(IEnumerable<IBufferSegment> segmentsToCopy);

        /// <summary>
        /// Writes byte segments into the bit buffer, overwriting the data in place.
        /// </summary>
        /// <param name="segmentToCopy">The progenitorial segment whose byte contents should be transferred.</param>
        void SetData(IBufferSegment segmentToCopy);
    }
}
