/*
 * Tracks a fixed-size block of memory as two parallel byte arrays: _data holds bit values and
 * _mask marks which of those bits are present, with bit i of byte n standing for address bit
 * n*8+i. Segments, ranges and other bitmasks are overlaid by setting mask bits and replacing the
 * data bits under them, so the newest source wins. Intersections and subtractions clear mask bits
 * and then zero the data bits no longer marked. Some operations change this instance's arrays in
 * place. Others fill caller-supplied arrays or clones and return a new bitmask. Runs of marked
 * bits can be turned back into AddressRanges or BufferSegmentCollections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public class BufferBitmask
    {
        /// <summary>
        /// This is the same array the instance writes to, so it reflects later changes.
        /// </summary>
        public IReadOnlyList<byte> Mask { get; }

        /// <summary>
        /// Takes the given arrays as they are, without copying or clearing them. Both need at least
        /// maxBytes bytes, since the loops index up to that count.
        /// </summary>
        public BufferBitmask(int maxBytes, byte[] backingDataBuffer, byte[] backingMaskBuffer)
        {
            _maxBytes = maxBytes;
            _data = backingDataBuffer;
            _mask = backingMaskBuffer;
            Mask = _mask;
        }

        public BufferBitmask(IBufferSegment segment, int maxBytes, byte[] backingDataBuffer, byte[] backingMaskBuffer) 
            : this(maxBytes, backingDataBuffer, backingMaskBuffer)
        {
            if (segment != null)
            {
                AddSegment(segment);
            }
        }

        public BufferBitmask(
            IEnumerable<IBufferSegment> initialBufferSegments,
            int maxBytes,
            byte[] backingDataBuffer,
            byte[] backingMaskBuffer)
            : this(maxBytes, backingDataBuffer, backingMaskBuffer)
        {
            if (initialBufferSegments != null)
            {
                AddSegments(initialBufferSegments);
            }
        }

        /// <summary>
        /// Clones both arrays, so Subtract and the mask-based Intersection can build their result
        /// without touching this instance.
        /// </summary>
        private BufferBitmask(BufferBitmask other)
            : this(other._maxBytes, (byte[]) other._data.Clone(), (byte[]) other._mask.Clone())
        {
        }

        /// <summary>
        /// For each byte the range touches, this sets the range's mask bits, clears the data under
        /// them, and ORs in the segment's byte, so the segment replaces what was there. It relies
        /// on the segment's data being zero outside its range, and the range must end within the
        /// arrays.
        /// </summary>
        public void AddSegment(IBufferSegment segment)
        {
            int byteIndex = segment.Location.ByteIndex;
            byte[] newMask = segment.Location.BitMask;

            for (int i = 0; i < newMask.Length; i++)
            {
                _mask[i + byteIndex] |= newMask[i];
                byte invertedMask = (byte) ~newMask[i];
                _data[byteIndex + i] &= invertedMask;
                _data[byteIndex + i] |= segment.Data[i];
            }
        }

        public void AddSegments(IEnumerable<IBufferSegment> segments)
        {
            segments.ThrowIfNull(nameof(segments));

            foreach (IBufferSegment segment in segments)
            {
                AddSegment(segment);
            }
        }

        /// <summary>
        /// Overlays every byte of other onto this instance. Bits marked in other replace this
        /// instance's bits, and bits other lacks are left alone.
        /// </summary>
        public void Add(BufferBitmask other)
        {
            if (other._maxBytes != _maxBytes)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(other),
                    FormattableString.Invariant($"Expected a {nameof(BufferBitmask)} of {_maxBytes} bytes, but was {other._maxBytes} bytes instead."));
            }

            for (int currentByte = 0; currentByte < _maxBytes; currentByte++)
            {
                AddByte(currentByte, other, this);
            }
        }

        /// <summary>
        /// Does the same overlay as Add, but only over the whole bytes each range touches. Bits of
        /// other that lie in a range's edge bytes but outside the range are copied too.
        /// </summary>
        public void AddPartial(BufferBitmask other, IEnumerable<AddressRange> byteRangesToAdd)
        {
            if (byteRangesToAdd == null)
            {
                throw new ArgumentNullException(nameof(byteRangesToAdd));
            }

            if (other._maxBytes != _maxBytes)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(other),
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Expected a BufferBitmask of {0} bytes, but was {1} bytes instead.",
                        _maxBytes,
                        other._maxBytes));
            }

            foreach (AddressRange range in byteRangesToAdd)
            {
                int byteIndex = range.ByteIndex;
                for (int currentByte = byteIndex, maxByte = currentByte + range.ByteCount; currentByte < maxByte; currentByte++)
                {
                    AddByte(currentByte, other, this);
                }
            }
        }

        /// <summary>
        /// Builds a new bitmask in the supplied arrays. Each byte starts as a copy of this
        /// instance, and then priorityBuffer's marked bits override it. Neither input is changed.
        /// </summary>
        public BufferBitmask Merge(BufferBitmask priorityBuffer, byte[] backingDataBuffer, byte[] backingMaskBuffer)
        {
            if (priorityBuffer == null)
            {
                throw new ArgumentNullException(nameof(priorityBuffer));
            }
            if (backingDataBuffer == null)
            {
                throw new ArgumentNullException(nameof(backingDataBuffer));
            }
            if (backingMaskBuffer == null)
            {
                throw new ArgumentNullException(nameof(backingMaskBuffer));
            }
            if (priorityBuffer._maxBytes != _maxBytes)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(priorityBuffer),
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Expected a BufferBitmask of {0} bytes, but was {1} bytes instead.",
                        _maxBytes,
                        priorityBuffer._maxBytes));
            }

            var mergedBitmasks = new BufferBitmask(_maxBytes, backingDataBuffer, backingMaskBuffer);
            for (int currentByte = 0; currentByte < _maxBytes; currentByte++)
            {
                mergedBitmasks._data[currentByte] = _data[currentByte];
                mergedBitmasks._mask[currentByte] = _mask[currentByte];

                // Bytes where priorityBuffer marks nothing keep the copied value, so its data
                // bytes there are never ORed in.
                if (priorityBuffer._mask[currentByte] != 0)
                {
                    AddByte(currentByte, priorityBuffer, mergedBitmasks);
                }
            }

            return mergedBitmasks;
        }

        /// <summary>
        /// Sets the source's mask bits in the target, clears the target data under them and ORs in
        /// the source data. For example, target mask 0x0F with data 0x05 and source mask 0xF0 with
        /// data 0x30 give mask 0xFF and data 0x35. Any source data bits outside its mask would also
        /// be ORed in, so the source is expected to keep those bits zero.
        /// </summary>
        private static void AddByte(int byteIndex, BufferBitmask source, BufferBitmask target)
        {
            target._mask[byteIndex] |= source._mask[byteIndex];
            byte invertedMask = (byte) ~source._mask[byteIndex];
            target._data[byteIndex] &= invertedMask;
            target._data[byteIndex] |= source._data[byteIndex];
        }

        /// <summary>
        /// Returns null when none of the range's bits are marked. Otherwise it copies the whole
        /// data bytes the range touches into a BufferSegment, whose constructor zeroes the edge
        /// bits outside the range. Unmarked bits inside the range come back as whatever _data
        /// holds.
        /// </summary>
        public IBufferSegment Read(AddressRange rangeToRead)
        {
            if (rangeToRead == null)
            {
                throw new ArgumentNullException(nameof(rangeToRead));
            }

            // EndByte is exclusive, so a range ending exactly at _maxBytes is accepted.
            if (rangeToRead.EndByte > _maxBytes)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(rangeToRead),
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Cannot read range: {0}. Exceeds maximum buffer size of {1} bytes.",
                        rangeToRead,
                        _maxBytes));
            }

            if (!Overlaps(rangeToRead))
            {
                return null;
            }

            byte[] data = new byte[rangeToRead.ByteCount];
            Array.Copy(_data, rangeToRead.ByteIndex, data, 0, data.Length);
            return new BufferSegment(rangeToRead, data);
        }

        /// <summary>
        /// Determines if the given address range overlaps any bits in this buffer.
        /// </summary>
        /// <param name="range">The range to check.</param>
        /// <returns>True if the address range overlaps with the buffer; otherwise false.</returns>
        public bool Overlaps(AddressRange range)
        {
            // Compares the range's per-byte bitmask with the stored mask byte by byte. For
            // example, a stored mask of 0x0F in byte 2 and a range over bits 20 to 23, whose mask
            // there is 0xF0, share no bits, so the result is false.
            int byteIndex = range.ByteIndex;
            byte[] mask = range.BitMask;

            for(int currentByte = 0; currentByte < range.ByteCount; currentByte++)
            {
                if ((_mask[byteIndex + currentByte] & mask[currentByte]) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the supplied arrays with just the bits of this instance that fall inside any of
        /// addressRanges. Only the bytes of combinedRange are zeroed first, so combinedRange must
        /// cover every range and the arrays must already be zero elsewhere for nothing extra to
        /// remain.
        /// </summary>
        public BufferBitmask Intersection(
            IEnumerable<AddressRange> addressRanges,
            AddressRange combinedRange,
            byte[] backingDataBuffer,
            byte[] backingMaskBuffer)
        {
            int byteIndex = combinedRange.ByteIndex;
            int byteCount = combinedRange.ByteCount;
            Array.Clear(backingDataBuffer, byteIndex, byteCount);
            Array.Clear(backingMaskBuffer, byteIndex, byteCount);
            var intersection = new BufferBitmask(_maxBytes, backingDataBuffer, backingMaskBuffer);
            foreach (AddressRange range in addressRanges)
            {
                byte[] rangeMask = range.BitMask;
                byteIndex = range.ByteIndex;

                for (int currentByte = byteIndex, maxBytes = rangeMask.Length + byteIndex; currentByte < maxBytes; currentByte++)
                {
                    intersection._mask[currentByte] |= (byte) (rangeMask[currentByte - byteIndex] & _mask[currentByte]);
                    // Data is masked by the intersection mask built up so far, so overlapping
                    // ranges only add bits and never remove them.
                    intersection._data[currentByte] |= (byte) (_data[currentByte] & intersection._mask[currentByte]);
                }
            }

            return intersection;
        }

        /// <summary>
        /// Returns a copy that keeps only the marked bits also set in mask, with data zeroed under
        /// cleared bits. mask needs at least _maxBytes bytes.
        /// </summary>
        public BufferBitmask Intersection(byte[] mask)
        {
            if (mask == null)
            {
                throw new ArgumentNullException(nameof(mask));
            }

            var intersection = new BufferBitmask(this);

            for (int currentByte = 0; currentByte < _maxBytes; currentByte++)
            {
                intersection._mask[currentByte] &= mask[currentByte];
                intersection._data[currentByte] &= intersection._mask[currentByte];
            }

            return intersection;
        }

        /// <summary>
        /// Returns a copy with the range's bits unmarked and their data zeroed. A null range gives
        /// an unchanged copy.
        /// </summary>
        public BufferBitmask Subtract(AddressRange rangeToRemove)
        {
            var result = new BufferBitmask(this);
            if (rangeToRemove == null)
            {
                return result;
            }

            byte[] rangeMask = rangeToRemove.BitMask;
            int byteIndex = rangeToRemove.ByteIndex;
            for (int index = 0; index < rangeToRemove.ByteCount; index++)
            {
                int byteIndexToRemove = byteIndex + index;
                result._mask[byteIndexToRemove] &= (byte) ~rangeMask[index];
                result._data[byteIndexToRemove] &= result._mask[byteIndexToRemove];
            }

            return result;
        }

        /// <summary>
        /// Works like the range form but takes a full-length bit array, whose length must equal
        /// _maxBytes.
        /// </summary>
        public BufferBitmask Subtract(byte[] bitsToRemove)
        {
            if (bitsToRemove.Length != _maxBytes)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bitsToRemove),
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Expected array of {0} bytes, but received {1} bytes instead.",
                        _maxBytes,
                        bitsToRemove.Length));
            }

            var result = new BufferBitmask(this);

            for (int x = 0; x < _maxBytes; x++)
            {
                result._mask[x] &= (byte) ~bitsToRemove[x];
                result._data[x] &= result._mask[x];
            }

            return result;
        }

        /// <summary>
        /// Works on a raw mask array only: it ORs in the range's bits and leaves data untouched.
        /// The array must reach the range's end.
        /// </summary>
        public static void AddToBitmask(byte[] thisMask, AddressRange rangeToAdd)
        {
            byte[] rangeMask = rangeToAdd.BitMask;
            int byteIndex = rangeToAdd.ByteIndex;

            for (int currentByte = 0; currentByte < rangeToAdd.ByteCount; currentByte++)
            {
                thisMask[currentByte + byteIndex] |= rangeMask[currentByte];
            }
        }

        /// <summary>
        /// Clears from thisMask every bit set in bitsToRemove, and the two arrays must be the same
        /// length.
        /// </summary>
        public static void RemoveFromBitmask(byte[] thisMask, byte[] bitsToRemove)
        {
            if (thisMask.Length != bitsToRemove.Length)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bitsToRemove),
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Expected array of {0} bytes, but received {1} bytes instead.",
                        thisMask.Length,
                        bitsToRemove.Length));
            }

            for (int x = 0; x < thisMask.Length; x++)
            {
                thisMask[x] &= (byte) ~bitsToRemove[x];
            }
        }

        /// <summary>
        /// Byte by byte, clears what dataToRemove already holds. A byte is cleared when every bit
        /// this instance marks is also marked in dataToRemove and the data under this instance's
        /// mask matches. For example, mask 0x0F with data 0x05 against mask 0xFF with data 0x35 is
        /// cleared, because 0x35 masked with 0x0F is 0x05. Bytes with an empty mask also pass the
        /// test and are zeroed.
        /// </summary>
        public void RemoveMatchingBytes(BufferBitmask dataToRemove)
        {
            if (dataToRemove == null)
            {
                throw new ArgumentNullException(nameof(dataToRemove));
            }
            if (dataToRemove._maxBytes != _maxBytes)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(dataToRemove),
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Expected a BufferBitmask of {0} bytes, but was {1} bytes instead.",
                        _maxBytes,
                        dataToRemove._maxBytes));
            }

            for (int currentByte = 0; currentByte < _maxBytes; currentByte++)
            {
                if ((byte)(_mask[currentByte] & dataToRemove._mask[currentByte]) == _mask[currentByte]
                    && (byte) (_data[currentByte] & _mask[currentByte]) == (byte) (dataToRemove._data[currentByte] & _mask[currentByte]))
                {
                    _mask[currentByte] = 0;
                    _data[currentByte] = 0;
                }
            }
        }

        /// <summary>
        /// Scans the mask for runs of consecutive marked bits, which may cross byte boundaries, and
        /// turns each run into a BufferSegment holding the data bytes it touches. For example, mask
        /// bytes 0x00, 0xF0, 0xFF, 0x03 give one run from bit 12 to bit 25, which becomes a 14-bit
        /// segment built from data bytes 1 to 3.
        /// </summary>
        public static explicit operator BufferSegmentCollection(BufferBitmask thisMask)
        {
            var segmentsToCombine = new List<IBufferSegment>();
            int segmentStartBitIndex = 0;
            int segmentStart = 0;
            bool addingSegment = false;

            for (int currentByteIndex = 0; currentByteIndex < thisMask._maxBytes; currentByteIndex++)
            {
                // Inside a run a full 0xFF byte cannot end it, and outside a run an empty byte
                // cannot start one, so either kind is skipped without checking its bits.
                if (addingSegment)
                {
                    if (thisMask._mask[currentByteIndex] == 0xFF)
                    {
                        continue;
                    }
                }
                else if (thisMask._mask[currentByteIndex] == 0)
                {
                    continue;
                }

                for (int currentBitIndexInByte = 0; currentBitIndexInByte < 8; currentBitIndexInByte++)
                {
                    byte currentBitMask = (byte)(1 << currentBitIndexInByte);

                    if (addingSegment)
                    {
                        // The first unmarked bit ends the run. Its length is this bit's address
                        // minus the start, and the data copy begins at the byte where the run
                        // started.
                        if ((currentBitMask & thisMask._mask[currentByteIndex]) == 0)
                        {
                            var addressRangeTemp = new AddressRange(segmentStartBitIndex, (currentBitIndexInByte + (currentByteIndex * 8)) - segmentStartBitIndex, AddressUnit.Bit);
                            int byteCount = addressRangeTemp.ByteCount;
                            byte[] bytes = new byte[byteCount];
                            Array.Copy(thisMask._data, segmentStart, bytes, 0, byteCount);
                            segmentsToCombine.Add(new BufferSegment(addressRangeTemp, bytes));
                            addingSegment = false;
                        }
                    }
                    else if ((currentBitMask & thisMask._mask[currentByteIndex]) != 0)
                    {
                        addingSegment = true;
                        segmentStart = currentByteIndex;
                        segmentStartBitIndex = ((currentByteIndex * 8) + currentBitIndexInByte);
                    }
                }
            }

            // A run still open after the last byte ends at _maxBytes*8 and takes every data byte
            // from its start byte onward.
            if (addingSegment)
            {
                var addressRangeTemp = new AddressRange(segmentStartBitIndex, (thisMask._maxBytes * 8) - segmentStartBitIndex, AddressUnit.Bit);
                int byteCount = thisMask._maxBytes - segmentStart;
                byte[] bytes = new byte[byteCount];
                Array.Copy(thisMask._data, segmentStart, bytes, 0, byteCount);
                segmentsToCombine.Add(new BufferSegment(addressRangeTemp, bytes));
            }

            return BufferSegmentCollection.CreateFromDiscreteSegments(segmentsToCombine);
        }

        /// <summary>
        /// Uses the same run scan as the conversion operator but produces ranges only. It tracks
        /// the start as a bit index and shifts every range by byteOffset*8 bits. For example, mask
        /// 0x0C with byteOffset 2 gives one 2-bit range starting at bit 18.
        /// </summary>
        internal static List<AddressRange> ConvertMaskToRanges(byte[] mask, int byteOffset)
        {
            var rangesToCombine = new List<AddressRange>();
            int bitOffset = byteOffset * 8;
            int segmentStart = 0;
            bool addingSegment = false;

            for (int currentByteIndex = 0; currentByteIndex < mask.Length; currentByteIndex++)
            {
                if (addingSegment)
                {
                    if (mask[currentByteIndex] == 0xFF)
                    {
                        continue;
                    }
                }
                else if (mask[currentByteIndex] == 0)
                {
                    continue;
                }

                for (int currentBitIndexInByte = 0; currentBitIndexInByte < 8; currentBitIndexInByte++)
                {
                    byte currentBitMask = (byte)(1 << currentBitIndexInByte);

                    if (addingSegment)
                    {
                        if ((currentBitMask & mask[currentByteIndex]) == 0)
                        {
                            rangesToCombine.Add(
                                new AddressRange(
                                    (segmentStart) + bitOffset,
                                    (currentBitIndexInByte + (currentByteIndex * 8)) - segmentStart,
                                    AddressUnit.Bit));
                            addingSegment = false;
                        }
                    }
                    else if ((currentBitMask & mask[currentByteIndex]) != 0)
                    {
                        addingSegment = true;
                        segmentStart = (currentByteIndex * 8) + currentBitIndexInByte;
                    }
                }
            }

            if (addingSegment)
            {
                rangesToCombine.Add(new AddressRange(segmentStart + bitOffset, (mask.Length * 8) - segmentStart, AddressUnit.Bit));
            }

            return rangesToCombine;
        }

        /// <summary>
        /// Runs the same scan over the whole bytes from bytesOfConcern.ByteIndex up to EndByte. A
        /// run still open at the end closes at EndByte*8, so the bit bounds inside the edge bytes
        /// of bytesOfConcern are not applied.
        /// </summary>
        public BufferSegmentCollection ToBufferSegmentCollection(AddressRange bytesOfConcern)
        {
            var segmentsToCombine = new List<IBufferSegment>();
            int segmentStartBitIndex = 0;
            int segmentStart = 0;
            bool addingSegment = false;

            for (int currentByteIndex = bytesOfConcern.ByteIndex; currentByteIndex < bytesOfConcern.EndByte; currentByteIndex++)
            {
                if (addingSegment)
                {
                    if (_mask[currentByteIndex] == 0xFF)
                    {
                        continue;
                    }
                }
                else if (_mask[currentByteIndex] == 0)
                {
                    continue;
                }

                for (int currentBitIndexInByte = 0; currentBitIndexInByte < 8; currentBitIndexInByte++)
                {
                    byte currentBitMask = (byte)(1 << currentBitIndexInByte);

                    if (addingSegment)
                    {
                        if ((currentBitMask & _mask[currentByteIndex]) == 0)
                        {
                            var addressRangeTemp = new AddressRange(segmentStartBitIndex, (currentBitIndexInByte + (currentByteIndex * 8)) - segmentStartBitIndex, AddressUnit.Bit);
                            int byteCount = addressRangeTemp.ByteCount;
                            byte[] bytes = new byte[byteCount];
                            Array.Copy(_data, segmentStart, bytes, 0, byteCount);
                            segmentsToCombine.Add(new BufferSegment(addressRangeTemp, bytes));
                            addingSegment = false;
                        }
                    }
                    else if ((currentBitMask & _mask[currentByteIndex]) != 0)
                    {
                        addingSegment = true;
                        segmentStart = currentByteIndex;
                        segmentStartBitIndex = ((currentByteIndex * 8) + currentBitIndexInByte);
                    }
                }
            }

            if (addingSegment)
            {
                var addressRangeTemp = new AddressRange(segmentStartBitIndex, (bytesOfConcern.EndByte * 8) - segmentStartBitIndex, AddressUnit.Bit);
                int byteCount = bytesOfConcern.EndByte - segmentStart;
                byte[] bytes = new byte[byteCount];
                Array.Copy(_data, segmentStart, bytes, 0, byteCount);
                segmentsToCombine.Add(new BufferSegment(addressRangeTemp, bytes));
            }

            return BufferSegmentCollection.CreateFromDiscreteSegments(segmentsToCombine);
        }

        public AddressRangeCollection ToAddressRangeCollection()
        {
            return AddressRangeCollection.CreateFromDiscreteRanges(ConvertMaskToRanges(_mask, 0));
        }

        public List<AddressRange> AddressRanges()
        {
            return ConvertMaskToRanges(_mask, 0);
        }

        public void Clear()
        {
            Clear(new AddressRange(0, _data.Length, AddressUnit.Byte));
        }

        /// <summary>
        /// Zeroes whole bytes, so every bit in the range's edge bytes is cleared, including bits
        /// outside the range. The range must end within _data.
        /// </summary>
        public void Clear(AddressRange rangeToClear)
        {
            if(rangeToClear.EndByte > _data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(rangeToClear), rangeToClear.EndByte, "Range must lie within the buffer");
            }

            Array.Clear(_data, rangeToClear.ByteIndex, rangeToClear.ByteCount);
            Array.Clear(_mask, rangeToClear.ByteIndex, rangeToClear.ByteCount);
        }

        public override string ToString()
        {
            return _maxBytes + "-byte bitmask";
        }

        /// <summary>
        /// Byte count that the loops and size checks use.
        /// </summary>
        private readonly int _maxBytes;
        /// <summary>
        /// Bit values, which matter only where the matching _mask bit is set. Intersection,
        /// Subtract and Clear zero them wherever the mask is cleared.
        /// </summary>
        private readonly byte[] _data;
        private readonly byte[] _mask;
    }
}
