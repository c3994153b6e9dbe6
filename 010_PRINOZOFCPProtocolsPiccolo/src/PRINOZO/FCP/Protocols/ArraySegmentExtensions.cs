using System;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Extension methods for the ArraySegment class.
    /// </summary>
    public static class ArraySegmentExtensions
    {
        /// <summary>
        /// Returns a view of the ArraySegment with the first items skipped.
        /// </summary>
        /// <remarks>
        /// This can be useful for performing transforms on one part of the buffer
        /// without affecting the rest (use with sliding windows).
        /// </remarks>
        /// <typeparam name="T">The array's element's type.</typeparam>
        /// <param name="source">The source ArraySegment.</param>
        /// <param name="count">The number of items to skip.</param>
        /// <returns>A part of the source ArraySegment.</returns>
        public static ArraySegment<T> Skip<T>(this ArraySegment<T> source, int count)
        {
            // The new segment runs to the end of the underlying array, not the end of the source
            // segment, so items past source.Count become visible; count must not exceed the
            // remaining array length.
            int newOffset = source.Offset + count;
            return new ArraySegment<T>(source.Array, newOffset, source.Array.Length - newOffset);
        }

        /// <summary>
        /// Returns a view of the ArraySegment with the first items taken up to a given count.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Cannot be null.</exception>
        /// <typeparam name="T">The array's element's type.</typeparam>
        /// <param name="source">The source ArraySegment.</param>
        /// <param name="count">The number of items to allow in the view.</param>
        /// <returns>A part of the source ArraySegment.</returns>
        public static ArraySegment<T> Take<T>(this ArraySegment<T> source, int count)
        {
            // Only the count is replaced; the offset is kept, and the constructor throws if offset
            // plus count passes the array's end.
            return new ArraySegment<T>(source.Array, source.Offset, count);
        }

        /// <summary>
        /// Retrieves an item by its index within the segment.
        /// </summary>
        /// <typeparam name="T">The array's element's type.</typeparam>
        /// <param name="source">The source ArraySegment.</param>
        /// <param name="index">The index of the desired item.</param>
        /// <returns>An item at a given index.</returns>
        public static T GetItem<T>(this ArraySegment<T> source, int index)
        {
            // The index is relative to the segment but only checked against the whole array, so an
            // index past Count still returns an item when the array is long enough.
            return source.Array[index + source.Offset];
        }
    }
}
