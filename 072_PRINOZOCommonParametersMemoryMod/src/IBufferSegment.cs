using System;
using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// A contiguous chunk of bytes
    /// </summary>
    public interface IBufferSegment : IComparable<IBufferSegment>, IEquatable<IBufferSegment>
    {
        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>The location.</value>
        AddressRange Location { get; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        byte[] Data { get; }

        /// <summary>Replaces this segment's data with the contents of another segment if they overlap.</summary>
        /// <param name="other">Segment to add to self</param>
        /// <param name="overwriteOverlappingData">
        /// <para>Determines what to do if the added segment overlaps the self segment.</para>
        /// <para><see langword="true"/> means that the added segment will replace any matching data regions in self.</para>
        /// <para><see langword="false"/> means that the added segment will only be included for unique (non-overlapping) memory regions.</para>
        ///</param>
        IBufferSegment Add(IBufferSegment other, bool overwriteOverlappingData = true);

        /// <summary>Removes the specified memory <paramref name="addressRange"/> from the segment and returns the remaining segment(s).</summary>
        /// <param name="addressRange">The range to remove.</param>
        IEnumerable<IBufferSegment> Subtract(AddressRange addressRange);

        /// <summary>Retrieves the portion of the image that exists within the specified range.</summary>
        /// <param name="addressRange">The range to retrieve.</param>
        IBufferSegment Intersect(AddressRange addressRange);
    }
}
