/*
 * Presents a plain byte array as memory that begins at a byte address, so callers read and write
 * using absolute AddressRanges and bit-level IBufferSegments. Reads wrap the whole array in an
 * uncloned BufferSegment and cut the requested range out through BufferSegmentCollection, so
 * results reflect the live array. Writes are split into single-byte pieces. Each piece is merged
 * into the existing byte by clearing the target bits and ORing in the new ones. An address becomes
 * an array index by subtracting _byteOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public class ArrayBackedRandomAccessBuffer : IRandomAccessBuffer
    {
        /// <summary>
        /// Uses the given array directly as the backing store without copying it, so outside
        /// changes to it show through reads.
        /// </summary>
        public ArrayBackedRandomAccessBuffer(byte[] state, int byteOffset = 0)
        {
            _buffer = state;
            _byteOffset = byteOffset;
        }

        public ArrayBackedRandomAccessBuffer(int size, int byteOffset = 0)
            : this(new byte[size], byteOffset)
        {
        }

        /// <summary>
        /// The array spans from the lowest ByteIndex to the highest EndByte of all segments, and
        /// that lowest byte becomes the offset. For example, segments at ByteIndex 4 to EndByte 6
        /// and ByteIndex 10 to EndByte 12 give an 8-byte array at offset 4, with the gap left zero.
        /// </summary>
        public ArrayBackedRandomAccessBuffer(IEnumerable<IBufferSegment> bufferSegments)
        {
            IBufferSegment[] segments = bufferSegments?.AsArray();
            if (segments == null || segments.Length == 0)
            {
                throw new ArgumentException("Buffer segments cannot be null or empty", nameof(bufferSegments));
            }

            Tuple<int, int> segmentsRange = GetSegmentCollectionRange(segments);
            _buffer = new byte[segmentsRange.Item2 - segmentsRange.Item1];
            _byteOffset = segmentsRange.Item1;

            SetData(segments);
        }

        /// <summary>
        /// startByteIndex is an array index and is shifted by _byteOffset before reading. With
        /// offset 100, a 10-byte array and start 3, this reads 7 bytes from address 103. A start of
        /// 0 returns the backing array itself, so writing to the result changes the buffer.
        /// </summary>
        public byte[] ReadToEnd(int startByteIndex = default)
        {
            if (startByteIndex >= _buffer.Length)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(startByteIndex),
                    startByteIndex,
                    "Start index cannot be more than buffer length.");
            }

            return startByteIndex == 0 ? _buffer : Read(new AddressRange(startByteIndex + _byteOffset, _buffer.Length - startByteIndex, AddressUnit.Byte));
        }

        public byte[] Read(AddressRange rangeToRead)
        {
            return ReadSegment(rangeToRead).Data;
        }

        /// <summary>
        /// Each range is read separately and folded in with IBufferSegment.Add, so where ranges
        /// overlap the later range wins. The sequence is enumerated twice and must yield the same
        /// ranges both times.
        /// </summary>
        public byte[] Read(IEnumerable<AddressRange> rangesToRead)
        {
            if (rangesToRead == null)
            {
                throw new ArgumentNullException(nameof(rangesToRead), "Cannot read a null collection of ranges");
            }

            AddressRange firstRange = rangesToRead.FirstOrDefault();
            if (firstRange == null)
            {
                throw new ArgumentException("Cannot read an empty collection of ranges", nameof(rangesToRead));
            }

            IBufferSegment readSegment = ReadSegment(firstRange);
            foreach (AddressRange range in rangesToRead.Skip(1))
            {
                readSegment = readSegment.Add(ReadSegment(range));
            }

            return readSegment.Data;
        }

        /// <summary>
        /// destinationByteOffset is an array index. A negative sourceLength copies the smaller of
        /// the data length and the space left after the destination. ConstrainedCopy throws on a
        /// span that does not fit and leaves the array unchanged.
        /// </summary>
        public void SetBytes(
            byte[] data,
            int destinationByteOffset = default,
            int sourceOffset = default,
            int sourceLength = -1)
        {
            int bytesPerWrite = sourceLength >= 0 ? sourceLength : Math.Min(_buffer.Length - destinationByteOffset, data.Length);
            Array.ConstrainedCopy(data, sourceOffset, _buffer, destinationByteOffset, bytesPerWrite);
        }

        /// <summary>
        /// Null and empty input are rejected before anything is written. Segments are then written
        /// in order, with later ones overwriting earlier bits.
        /// </summary>
        public void SetData(IEnumerable<IBufferSegment> segmentsToCopy)
        {
            if (segmentsToCopy == null)
            {
                throw new ArgumentNullException(nameof(segmentsToCopy), "Cannot write to a null collection of buffer segments");
            }

            if (!segmentsToCopy.Any())
            {
                throw new ArgumentException("Cannot write to an empty list of buffer segments", nameof(segmentsToCopy));
            }

            foreach (IBufferSegment segment in segmentsToCopy)
            {
                SetData(segment);
            }
        }

        public void SetData(IBufferSegment segmentToCopy)
        {
            if (segmentToCopy == null)
            {
                throw new ArgumentNullException(nameof(segmentToCopy), "Cannot write to a null buffer segment");
            }

            // A segment touching several bytes is split into one range per byte, and its data
            // bytes are paired with those ranges in order. Each pair is then written through this
            // method as a single-byte segment.
            List<AddressRange> allRanges = segmentToCopy.Location.SplitOnByteBounds().ToList();
            if (allRanges.Count > 1)
            {
                SetData(segmentToCopy.Data.ZipToArray(allRanges, (byte b, AddressRange range) => new BufferSegment(range, new byte[] { b })));
            }
            else
            {
                // Keeps the existing bits outside the segment's range and ORs in the segment's
                // byte. This relies on that byte being zero outside the range, which
                // BufferSegment's range constructor ensures.
                byte bitsToWrite = (byte)(_buffer[segmentToCopy.Location.ByteIndex - _byteOffset].ClearBits(segmentToCopy.Location) | segmentToCopy.Data[0]);
                SetBytes(new byte[] { bitsToWrite }, segmentToCopy.Location.ByteIndex - _byteOffset);
            }
        }

        public int ByteCount => _buffer.Length;
        
        /// <summary>
        /// Address of element 0 of _buffer.
        /// </summary>
        private readonly int _byteOffset;
        private readonly byte[] _buffer;

        /// <summary>
        /// Returns the lowest ByteIndex and highest EndByte as a start/end pair, with the end
        /// exclusive because the caller uses end minus start as the length.
        /// </summary>
        private static Tuple<int, int> GetSegmentCollectionRange(IBufferSegment[] segments)
        {
            int min = int.MaxValue;
            int max = int.MinValue;
            for (int i = 0; i < segments.Length; i++)
            {
                AddressRange range = segments[i].Location;
                if (range.ByteIndex < min)
                {
                    min = range.ByteIndex;
                }

                if (range.EndByte > max)
                {
                    max = range.EndByte;
                }
            }

            return Tuple.Create(min, max);
        }

        /// <summary>
        /// Reads through a one-segment collection over the live array, then trims the result to the
        /// array's own bounds.
        /// </summary>
        private IBufferSegment ReadSegment(AddressRange rangeToRead)
        {
            if (rangeToRead == null)
            {
                throw new ArgumentNullException(nameof(rangeToRead), "Cannot read a null range");
            }

            var segment = new BufferSegment(_byteOffset, _buffer, false);
            return new BufferSegmentCollection(segment).Read(rangeToRead).Intersect(segment.Location);
        }
    }
}
