/*
 * Pairs a run of bits at an absolute bit address with the bytes that hold them. _bytes covers
 * every byte the range touches, and each bit sits at its own position within its byte: bit i of
 * _bytes[k] is address bit FirstByteBitIndex + 8k + i. The range constructor zeroes bits outside
 * the range. This lets Add, Intersect and Subtract work by copying whole bytes and then fixing
 * only the shared edge bytes. Ordering and equality compare the range first and then the bytes.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public class BufferSegment : IBufferSegment, IComparable<IBufferSegment>, IEquatable<IBufferSegment>
    {
        /// <summary>
        /// Covers whole bytes starting at byteIndex. The limit keeps byteIndex*8 within int; the
        /// largest accepted value gives 268435454*8 = 2147483632. With skipCloningBytes the segment
        /// shares the caller's array, so later changes to it show through.
        /// </summary>
        public BufferSegment(int byteIndex, byte[] bytes, bool skipCloningBytes = false)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            if (byteIndex >= 268435455)
            {
                throw new ArgumentOutOfRangeException(nameof(byteIndex), byteIndex, "Value is too large");
            }

            _bitRange = new AddressRange(byteIndex * 8, bytes.Length * 8, AddressUnit.Bit);
            if (skipCloningBytes)
            {
                _bytes = bytes;
            }
            else
            {
                _bytes = (byte[])bytes.Clone();
            }
        }

        /// <summary>
        /// bytes must be exactly as long as the range's byte count. The edge bits outside the range
        /// are then zeroed, which writes into the caller's array when cloning is skipped.
        /// </summary>
        public BufferSegment(AddressRange bitRange, byte[] bytes, bool skipCloningBytes = false)
        {
            if (bitRange == null)
            {
                throw new ArgumentNullException(nameof(bitRange));
            }
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            if (bytes.Length != bitRange.ByteCount)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes),
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "{0} byte(s) were expected, but {1} byte(s) received.",
                        bitRange.ByteCount,
                        bytes.Length));
            }

            _bitRange = bitRange;
            if (skipCloningBytes)
            {
                _bytes = bytes;
            }
            else
            {
                _bytes = (byte[])bytes.Clone();
            }

            _bytes.ClearBitsOutsideOfRange(_bitRange);
        }

        /// <summary>
        /// BitArray.CopyTo packs bit 0 into the low bit of byte 0, so the bytes are shifted up by
        /// bitIndex%8 to put each bit at its address position.
        /// </summary>
        public BufferSegment(int bitIndex, BitArray bits)
        {
            if (bits == null)
            {
                throw new ArgumentNullException(nameof(bits));
            }

            _bitRange = new AddressRange(bitIndex, bits.Length, AddressUnit.Bit);

            byte[] unalignedBytes = new byte[UnalignedByteCount(bits.Length)];
            bits.CopyTo(unalignedBytes, 0);
            _bytes = AlignBits(unalignedBytes, _bitRange);
        }

        public AddressRange Location => _bitRange;

        public byte[] Data => _bytes;

        /// <summary>
        /// Orders by range first, and for equal ranges the first differing byte decides. A null
        /// other sorts first.
        /// </summary>
        public int CompareTo(IBufferSegment other)
        {
            if (other == null)
            {
                return 1;
            }

            int diff = _bitRange.CompareTo(other.Location);
            if (diff == 0 && !_bytes.SequenceEqual(other.Data))
            {
                diff = _bytes.Zip(other.Data, (byte byte1, byte byte2) => byte1.CompareTo(byte2)).First((i) => i != 0);
            }

            return diff;
        }

        /// <summary>
        /// Builds a segment spanning both ranges. Each side's bytes are copied to their byte offset
        /// from the combined first byte, with the winning side copied last so it overwrites shared
        /// whole bytes. Edge bytes touched by both ranges are then rebuilt bit by bit. For example,
        /// this over bits 0 to 3 holding 0x05 and other over bits 4 to 7 holding 0x30 both land in
        /// byte 0. The copies leave 0x30, and the rebuild yields 0x35 because no bits overlap.
        /// </summary>
        public IBufferSegment Add(IBufferSegment other, bool overwriteOverlappingData = true)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            AddressRange resultRange = _bitRange.CombineWith(other.Location);
            int resultFirstByteBitIndex = resultRange.FirstByteBitIndex();
            // End indexes use EndBit - 1 because EndBit is exclusive.
            int thisSegmentStartIndex = (_bitRange.BitIndex - resultFirstByteBitIndex) / 8;
            int thisSegmentEndIndex = (_bitRange.EndBit - resultFirstByteBitIndex - 1) / 8;
            int otherSegmentStartIndex = (other.Location.BitIndex - resultFirstByteBitIndex) / 8;
            int otherSegmentEndIndex = (other.Location.EndBit - resultFirstByteBitIndex - 1) / 8;

            byte[] resultBytes = new byte[resultRange.ByteCount];

            if (overwriteOverlappingData)
            {
                Array.Copy(Data, 0, resultBytes, thisSegmentStartIndex, Data.Length);
                Array.Copy(other.Data, 0, resultBytes, otherSegmentStartIndex, other.Data.Length);
            }
            else
            {
                Array.Copy(other.Data, 0, resultBytes, otherSegmentStartIndex, other.Data.Length);
                Array.Copy(Data, 0, resultBytes, thisSegmentStartIndex, Data.Length);
            }

            // Only the first and last byte of each side can be partly shared, so at most these
            // four positions need rebuilding, and the set drops duplicates.
            var partialBytesToCheck = new System.Collections.Generic.HashSet<int>
            {
                thisSegmentStartIndex,
                thisSegmentEndIndex,
                otherSegmentStartIndex,
                otherSegmentEndIndex
            };

            foreach (int byteToCheck in partialBytesToCheck)
            {
                var byteAddressRange = new AddressRange(resultFirstByteBitIndex + (byteToCheck * 8), 8, AddressUnit.Bit);
                if (_bitRange.Overlaps(byteAddressRange) && other.Location.Overlaps(byteAddressRange))
                {
                    byte otherByte = other.Data[byteToCheck - otherSegmentStartIndex];
                    byte thisByte = Data[byteToCheck - thisSegmentStartIndex];
                    AddressRange overlappingIndex = byteAddressRange.IntersectWith(_bitRange).IntersectWith(other.Location);

                    if (overwriteOverlappingData)
                    {
                        thisByte = thisByte.ClearBits(overlappingIndex);
                    }
                    else
                    {
                        otherByte = otherByte.ClearBits(overlappingIndex);
                    }

                    resultBytes[byteToCheck] = (byte)(thisByte | otherByte);
                }
            }

            return new BufferSegment(resultRange, resultBytes);
        }

        /// <summary>
        /// Copies bytes starting at the shared range's byte offset from this segment's first byte.
        /// The constructor then zeroes the bits outside the shared range.
        /// </summary>
        public IBufferSegment Intersect(AddressRange addressRange)
        {
            if (addressRange == null)
            {
                throw new ArgumentNullException(nameof(addressRange));
            }

            AddressRange subsection = addressRange.IntersectWith(_bitRange);
            var selectedBytes = new byte[subsection.ByteCount];
            int indexOffset = subsection.FirstByteBitIndex()/8 - _bitRange.FirstByteBitIndex()/8;
                    
            Array.Copy(_bytes, indexOffset, selectedBytes, 0, selectedBytes.Length);

            return new BufferSegment(subsection, selectedBytes);
        }

        /// <summary>
        /// Returns one segment per remaining piece, each copied from this segment's bytes at that
        /// piece's byte offset. When nothing overlaps, this segment itself is returned.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IBufferSegment> Subtract(AddressRange addressRange)
        {
            if (_bitRange.Overlaps(addressRange))
            {
                AddressRangeCollection remainingRanges = _bitRange.Subtract(addressRange);
                var result = new System.Collections.Generic.List<IBufferSegment>();
                foreach (AddressRange newRange in remainingRanges)
                {
                    var subsection = new byte[newRange.ByteCount];
                    int indexOffset = newRange.FirstByteBitIndex()/8 - _bitRange.FirstByteBitIndex()/8;
                    
                    Array.Copy(_bytes, indexOffset, subsection, 0, subsection.Length);

                    var newSegment = new BufferSegment(newRange, subsection);
                    result.Add(newSegment);
                }

                return result;
            }
            else
            {
                return new[] { this };
            }
        }

        public int SizeInBytes => _bytes.Length;

        public override string ToString()
        {
            return _bitRange.ToString();
        }

        #region Structural equality handling

        /// <summary>
        /// Only another BufferSegment can compare equal through this override; any other type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as BufferSegment);
        }

        public virtual bool Equals(IBufferSegment other)
        {
            return other != null && Location.Equals(other.Location) && Data.SequenceEqual(other.Data);
        }

        public override int GetHashCode()
        {
            int bytesHash = 0;
            if (_bytes != null)
            {
                foreach (byte b in _bytes)
                {
                    bytesHash = (bytesHash * 31) ^ b;
                }
            }

            return ((_bitRange != null ? _bitRange.GetHashCode() : 0) * 397) ^ bytesHash;
        }

        #endregion Structural equality handling

        private readonly AddressRange _bitRange;
        private readonly byte[] _bytes;

        /// <summary>
        /// Shifts the bits up by BitIndex%8 across the array, carrying each byte's top bits into
        /// the next byte. For example, bitIndex 13 with five set bits turns unaligned 0x1F into
        /// 0xE0 plus a carried 0x03, which places the bits at addresses 13 to 17.
        /// </summary>
        private static byte[] AlignBits(byte[] unalignedBytes, AddressRange bitRange)
        {
            int unalignedBitCount = bitRange.BitIndex % 8;
            if (unalignedBitCount == 0)
            {
                return unalignedBytes;
            }

            var alignedBytes = new byte[bitRange.ByteCount];
            int shiftCount = 8 - unalignedBitCount;
            byte mask = 0;

            for (int byteIndex = 0; byteIndex < unalignedBytes.Length; byteIndex++)
            {
                alignedBytes[byteIndex] = (byte)((unalignedBytes[byteIndex] << unalignedBitCount) | mask);
                mask = (byte)(unalignedBytes[byteIndex] >> shiftCount);
            }

            // The final carry needs its own byte when the shift pushes bits past the unaligned
            // length.
            if (alignedBytes.Length > unalignedBytes.Length)
            {
                alignedBytes[alignedBytes.Length - 1] = mask;
            }

            return alignedBytes;
        }

        /// <summary>
        /// Rounds a bit count up to whole bytes, so 13 bits need 2.
        /// </summary>
        private static int UnalignedByteCount(int bitCount)
        {
            return ((bitCount + 7) >> 3);
        }
    }
}
