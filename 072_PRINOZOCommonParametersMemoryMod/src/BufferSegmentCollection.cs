using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// Keeps segments sorted by start bit, with adjacent or overlapping segments merged into one,
    /// so enumeration yields disjoint segments in address order.
    /// </summary>
    public class BufferSegmentCollection : IEnumerable<IBufferSegment>
    {
        private readonly Lazy<List<IBufferSegment>> _lazySegments;
        
        public BufferSegmentCollection()
            : this((IEnumerable<IBufferSegment>)null) { }
        
        public BufferSegmentCollection(IBufferSegment segment)
            : this((segment != null) ? new [] { segment } : null) { }
        
        public BufferSegmentCollection(IEnumerable<IBufferSegment> initialBufferSegments)
        {
            // Initial segments go through the merging Add, so unsorted or overlapping input is
            // normalised; a null sequence gives an empty collection.
            _lazySegments = new Lazy<List<IBufferSegment>>(() => AddRange(new List<IBufferSegment>(), initialBufferSegments, true));
        }

        /// <summary>
        /// Skips merging, so the caller must supply segments that are already disjoint and ordered,
        /// or later Add and Equals calls see an unnormalised list.
        /// </summary>
        internal static BufferSegmentCollection CreateFromDiscreteSegments(IEnumerable<IBufferSegment> initialBufferSegments)
        {
            // Create a new, empty object.
            BufferSegmentCollection newObject = new BufferSegmentCollection();

            // Add the initial segments directly, without merging.
            newObject.Segments.AddRange(initialBufferSegments);

            return newObject;
        }

        public virtual void Add(IBufferSegment segment, bool overwriteOverlappingData = true)
        {
            Add(Segments, segment, overwriteOverlappingData);
        }

        /// <summary>
        /// Every segment that overlaps or adjoins the new one is absorbed into it, so one call can
        /// collapse several stored segments into a single entry.
        /// </summary>
        private static void Add(List<IBufferSegment> currentSegments, IBufferSegment newSegment, bool overwriteOverlappingData)
        {
            if (newSegment == null)
            {
                throw new ArgumentNullException("newSegment");
            }

            // First, find where to insert the new segment, based on its address.
            // Also, find the first segment that adjacent to, or overlaps, the new one. We keep track of the index of that segment.
            int newSegmentStart = newSegment.Location.BitIndex;
            // Stays null when nothing merges; then the insert position falls back to just after
            // the last segment starting before the new one.
            int? firstAdjacentOrOverlappingSegmentIndex = null;
            int lastNonAdjacentNonOverlappingSegmentIndex = -1;

            int segmentIndex = 0;
            while (segmentIndex < currentSegments.Count)
            {
                IBufferSegment currentSegment = currentSegments[segmentIndex];
                if (currentSegment.Location.BitIndex < newSegmentStart)
                {
                    // This segment does not need insertion.
                    lastNonAdjacentNonOverlappingSegmentIndex = segmentIndex;
                }

                // Merged segments are removed and the loop index is not advanced, so the next
                // entry shifts into this slot and is checked against the grown segment.
                if (newSegment.Location.OverlapsOrIsAdjacentTo(currentSegment.Location))
                {
                    // Remember where all of this started so we can insert the new segment at the right place eventually.
                    firstAdjacentOrOverlappingSegmentIndex = firstAdjacentOrOverlappingSegmentIndex ?? segmentIndex;

                    // Adjoin this segment (but don't insert - index doesn't increment).
                    currentSegments.RemoveAt(segmentIndex);
                    // The stored segment is the receiver and the new data is the argument, so the
                    // overwrite flag decides whether the incoming bytes replace existing ones.
                    newSegment = currentSegment.Add(newSegment, overwriteOverlappingData);
                }
                else
                {
                    // Doesn't overlap or adjoin.
                    segmentIndex++;
                }
            }

            // Inserting at the first merged index keeps the list sorted, because the merged
            // segment starts no later than any segment it absorbed.
            currentSegments.Insert(firstAdjacentOrOverlappingSegmentIndex ?? (lastNonAdjacentNonOverlappingSegmentIndex + 1), newSegment);
        }

        public void AddRange(IEnumerable<IBufferSegment> segments, bool overwriteOverlappingData = true)
        {
            if (segments == null)
            {
                throw new ArgumentNullException("segments");
            }

            AddRange(Segments, segments, overwriteOverlappingData);
        }

        private static List<IBufferSegment> AddRange(List<IBufferSegment> currentSegments, IEnumerable<IBufferSegment> newSegments, bool overwriteOverlappingData)
        {
            if (newSegments != null)
            {
                foreach (IBufferSegment segment in newSegments)
                {
                    Add(currentSegments, segment, overwriteOverlappingData);
                }
            }

            return currentSegments;
        }

        /// <summary>
        /// Returns null when nothing overlaps; otherwise bits of the range not covered by any
        /// segment stay zero in the result.
        /// </summary>
        public IBufferSegment Read(AddressRange rangeToRead)
        {
            if (rangeToRead == null)
            {
                throw new ArgumentNullException("rangeToRead");
            }

            // We take the union of the segments. Some combination of them will produce
            // our desired range, but we do not know at this point which ones.
            IEnumerable<IBufferSegment> segmentsThatOverlap =
                from candidate in Segments
                where candidate.Location.Overlaps(rangeToRead)
                select candidate;

            // The query is re-run on each enumeration; Segments must not change between this check
            // and the loop below.
            if (segmentsThatOverlap.Any() == false)
            {
                return null;
            }

            IBufferSegment result = new BufferSegment(rangeToRead, new byte[rangeToRead.ByteCount], false);
            foreach (IBufferSegment segment in segmentsThatOverlap)
            {
                result = result.Add(segment.Intersect(rangeToRead), true);
            }

            return result;
        }

        /// <summary>
        /// Each range is intersected separately, so overlapping input ranges yield overlapping
        /// result segments even though they bypass merging.
        /// </summary>
        public BufferSegmentCollection Intersection(IEnumerable<AddressRange> addressRanges)
        {
            if (addressRanges == null)
            {
                throw new ArgumentNullException("addressRanges");
            }

            var resultSegments = new List<IBufferSegment>();
            foreach (AddressRange range in addressRanges)
            {
                foreach (IBufferSegment segment in Segments)
                {
                    if (range.Overlaps(segment.Location))
                    {
                        resultSegments.Add(segment.Intersect(range));
                    }
                }
            }

            // Using optimized constructor, since we already know that the segments are discrete.
            return CreateFromDiscreteSegments(resultSegments);
        }

        /// <summary>
        /// A null range returns this same instance rather than a copy, so later changes to the
        /// result also change the source.
        /// </summary>
        public BufferSegmentCollection Subtract(AddressRange rangeToRemove)
        {
            if (rangeToRemove == null)
            {
                return this;
            }

            var resultSegments = new List<IBufferSegment>();
            foreach (IBufferSegment segment in Segments)
            {
                if (rangeToRemove.Overlaps(segment.Location))
                {
                    resultSegments.AddRange(segment.Subtract(rangeToRemove));
                }
                else
                {
                    resultSegments.Add(segment);
                }
            }

            // Using optimized constructor, since we already know that the segments are discrete.
            return CreateFromDiscreteSegments(resultSegments);
        }

        public BufferSegmentCollection Subtract(IEnumerable<AddressRange> addressRanges)
        {
            // Each step builds a new collection from the previous result; an empty sequence
            // returns this instance.
            return addressRanges.Aggregate(this, (bsc, addr) => bsc.Subtract(addr));
        }

        public AddressRangeCollection ToAddressRangeCollection()
        {
            return new AddressRangeCollection(this);
        }

        public IEnumerable<AddressRange> AddressRanges()
        {
            return Segments.Select(segment => segment.Location);
        }

        /// <summary>
        /// Create a BufferSegmentCollection in which all the address ranges are offset by
        /// a number of bytes.
        /// </summary>
        /// <param name="offsetInBytes">How far to shift all the address ranges, in byte-space.</param>
        public BufferSegmentCollection OffsetByBytes(int offsetInBytes)
        {
            // Zero offset returns the same instance; any other offset builds a new collection that
            // shares each segment's Data buffer.
            if (offsetInBytes == 0)
            {
                return this;
            }

            var output = new BufferSegmentCollection();
            foreach (IBufferSegment segment in this)
            {
                output.Add(new BufferSegment(segment.Location.OffsetByBytes(offsetInBytes), segment.Data, false));
            }

            return output;
        }

        public void Clear()
        {
            Segments.Clear();
        }

        #region IEnumerable Implementation

        public IEnumerator<IBufferSegment> GetEnumerator()
        {
            return Segments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Segments.GetEnumerator();
        }

        #endregion

        public int Count
        {
            get { return Segments.Count; }
        }

        protected List<IBufferSegment> Segments
        {
            get
            {
                return _lazySegments.Value;
            }
        }

        #region String & Equals() & GetHashCode()

        public override string ToString()
        {
            return "{" + (string.Join(",", Segments)) + "}"; 
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BufferSegmentCollection);
        }

        /// <summary>
        /// Relies on both lists being in normalised order, so equal contents built by different
        /// merge paths compare element by element.
        /// </summary>
        protected bool Equals(BufferSegmentCollection other)
        {
            if (other == null || Segments.Count != other.Count)
            {
                return false;
            }
            else
            {
                return Segments.Zip(other, (segment1, segment2) => segment1.Equals(segment2)).All(equality => equality);
            }
        }

        public override int GetHashCode()
        {
            if (Segments == null)
            {
                return 0;
            }

            // Combines the segment hashes in order, so collections that are equal by Equals hash
            // the same.
            return Segments.Aggregate(17, (hash, segment) => unchecked(hash * 31 + segment.GetHashCode()));
        }
        #endregion

    }

}
