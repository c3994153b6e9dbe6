using System;
using System.Globalization;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    using MM = AddressRange;

    /// <summary>
    /// Immutable bit-granular region of device memory. Start and end are half-open in bits and
    /// bytes. Equality, hashing and ordering use only BitIndex and BitCount. The ordering sorts by
    /// start bit, then by length.
    /// </summary>
    public class AddressRange : IComparable<MM>, IEquatable<MM>
    {
        /// <summary>
        /// The index of the start of the range in bits relative to the beginning of the memory area.
        /// </summary>
        public readonly int BitIndex;

        /// <summary>
        /// The index of the start of the range in bytes relative to the beginning of the memory area.
        /// </summary>
        public readonly int ByteIndex;

        /// <summary>
        /// The count in bits of the memory area represented by this range.
        /// </summary>
        public readonly int BitCount;

        /// <summary>
        /// The count in bytes of the memory area represented by this range.
        /// </summary>
        public readonly int ByteCount;

        /// <summary>
        /// The smallest index that is not included in this range, in bits.
        /// </summary>
        public readonly int EndBit;

        /// <summary>
        /// The smallest index that is not included in this range, in bytes.
        /// </summary>
        public readonly int EndByte;

        /// <summary>
        /// Built lazily by BitMask, once per instance. Safe to keep because every field it depends
        /// on is readonly.
        /// </summary>
        private byte[] _bitMaskCache;

        /// <summary>
        /// Both values are in the given unit, bytes unless another is named. The index may be zero
        /// but the length must be positive, so an empty range can never exist.
        /// </summary>
        public AddressRange(int index, int length, AddressUnit unitOfMeasurement = AddressUnit.Byte)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            // GetBitCount throws once the value reaches int.MaxValue / 8, in either unit. That
            // caps how large an index or length can be.
            BitIndex = GetBitCount(index, unitOfMeasurement);
            ByteIndex = BitIndex / 8;

            BitCount = GetBitCount(length, unitOfMeasurement);
            EndBit = BitIndex + BitCount;

            // ByteCount counts every byte touched, including partial ones. Example: BitIndex 6 and
            // BitCount 4 give 6 + 4 = 10 bits, so 2 bytes. ByteIndex is 0 and EndByte is 2.
            int bitsRemainderInByte = (BitIndex % 8) + BitCount;
            ByteCount = GetByteCount(bitsRemainderInByte);
            EndByte = ByteIndex + ByteCount;
        }

        /// <summary>
        /// The mask representing the bits used by this range.
        /// </summary>
        internal byte[] BitMask
        {
            get
            {
                if (_bitMaskCache == null)
                {
                    // One mask byte per touched byte, starting at ByteIndex. Bits are set only
                    // inside the range.
                    _bitMaskCache = new byte[ByteCount];
                    _bitMaskCache.FillWith((byte)0xFF);
                    _bitMaskCache.ClearBitsOutsideOfRange(this);
                }
                return _bitMaskCache;
            }
        }

        /// <returns>
        /// A byte with all bits set that are between <see cref="BitIndex"/> and the start of the leading byte.
        /// </returns>
        internal byte LeadingByteMask()
        {
            // Bit 0 is the lowest-order bit of a byte. Example: BitIndex 11 gives 3 skipped bits
            // and a mask of 0xF8.
            int bitsToRemoveFromLeading = BitIndex % 8;
            return (byte)~((1 << bitsToRemoveFromLeading) - 1);
        }

        /// <returns>
        /// A byte with all bits set that are between the end of the trailing byte and (<see cref="EndBit"/> % 8).
        /// </returns>
        internal byte TrailingByteMask()
        {
            // The result is 1..8, never 0, so a range ending on a byte boundary keeps the whole
            // trailing byte. Example: EndBit 13 keeps 5 bits and gives 0x1F; EndBit 16 gives 0xFF.
            int bitsToKeepInTrailing = ((EndBit - 1) % 8) + 1;
            return (byte)((1 << bitsToKeepInTrailing) - 1);
        }

        public override string ToString()
        {
            // The byte form is used only when both start and length are whole bytes. Otherwise the
            // bit form is used.
            if (BitIndex % 8 == 0 && BitCount % 8 == 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "bytes [{0}, {1})", ByteIndex, EndByte);
            }
            return string.Format(CultureInfo.InvariantCulture, "bits [{0}, {1})", BitIndex, EndBit);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the same two fields that Equals compares, so equal ranges always hash
                // alike.
                return (BitIndex * 397) ^ BitCount;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MM)obj);
        }

        public bool Equals(MM other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return
                BitIndex == other.BitIndex && BitCount == other.BitCount;
        }

        /// <summary>
        /// Compares the current instance with another range and returns an integer that indicates
        /// whether the current instance precedes, follows, or occurs in the same position in the sort
        /// order as the other range.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has
        /// these meanings: Value Meaning Less than zero This instance precedes other in the sort order.
        /// Zero This instance occurs in the same position in the sort order as other. Greater than
        /// zero This instance follows other in the sort order.
        /// </returns>
        /// <remarks>Based on http://codereview.stackexchange.com/q/95934.</remarks>
        public int CompareTo(MM other)
        {
            // Throws NullReferenceException on a null argument. The < and > operators therefore
            // also need non-null operands.
            var indexCompare = BitIndex.CompareTo(other.BitIndex);
            if (indexCompare != 0)
            {
                return indexCompare;
            }

            return BitCount.CompareTo(other.BitCount);
        }

        public static bool operator ==(MM lhs, MM rhs)
        {
            // Two nulls compare equal. A null compared with a non-null is unequal.
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }
            return lhs.Equals(rhs);
        }

        public static bool operator !=(MM lhs, MM rhs)
        {
            return !(lhs == rhs);
        }

        public static bool operator <(MM lhs, MM rhs)
        {
            return lhs.CompareTo(rhs) < 0;
        }

        public static bool operator >(MM lhs, MM rhs)
        {
            return lhs.CompareTo(rhs) > 0;
        }

        /// <summary>
        /// Determines whether an address range contains a specified index of an object represented
        /// by an Address.
        /// </summary>
        /// <param name="unit">Whether the index represents bits or bytes.</param>
        /// <param name="index">The index of the object represented by an Address.</param>
        /// <returns>true if the range contains the index, otherwise false.</returns>
        public bool Contains(AddressUnit unit, int index)
        {
            int bit = GetBitCount(index, unit);
            return bit >= BitIndex && bit < EndBit;
        }

        /// <summary>
        /// Determines whether the address range is a subset of another address range.
        /// </summary>
        /// <param name="other">The potential superset of the current range.</param>
        /// <returns>true if the range is contained by another range, false otherwise.</returns>
        public bool Contains(MM other)
        {
            // True only when other starts inside this range and ends at or before EndBit.
            return Contains(AddressUnit.Bit, other.BitIndex) &&
                     !(EndBit < other.EndBit);
        }

        /// <summary>
        /// Determines whether the address range overlaps with another range.
        /// </summary>
        /// <param name="other">The range the current range is being tested against.</param>
        /// <returns>true if ranges overlap, false otherwise.</returns>
        public bool Overlaps(MM other)
        {
            // Half-open test, so ranges that only touch do not overlap.
            return BitIndex < other.EndBit && EndBit > other.BitIndex;
        }

        /// <summary>
        /// Determines whether the address range is adjacent to another range.
        /// </summary>
        /// <param name="other">The range the current range is being tested against.</param>
        /// <returns>true if ranges are adjacent, false otherwise.</returns>
        public bool IsAdjacentTo(MM other)
        {
            // True only when the ranges touch end to start without sharing a bit.
            return BitIndex == other.EndBit || EndBit == other.BitIndex;
        }

        /// <summary>
        /// Determines whether the address range is adjacent to or overlaps with another range.
        /// </summary>
        /// <param name="other">The range the current range is being tested against.</param>
        /// <returns>true if ranges are adjacent or intersect, false otherwise.</returns>
        public bool OverlapsOrIsAdjacentTo(MM other)
        {
            // Inclusive comparisons make touching ranges count as well as overlapping ones.
            return BitIndex <= other.EndBit && EndBit >= other.BitIndex;
        }

        /// <returns>The tightest combination of ranges containing this and <paramref name="other"/></returns>
        public AddressRange CombineWith(MM other)
        {
            // Fills any gap between the two ranges. Example: bits [0,4) and [8,12) combine to
            // [0,12).
            return Combine(this, other);
        }

        /// <returns>The tightest combination of ranges composed of the portions of this and <paramref name="other"/> that
        /// overlap.</returns>
        public AddressRange IntersectWith(MM other)
        {
            return Intersect(this, other);
        }

        /// <summary>
        /// Yields zero, one or two pieces. Disjoint input returns this range unchanged.
        /// </summary>
        public AddressRangeCollection Subtract(MM other)
        {
            return Difference(this, other);
        }

        /// <summary>
        /// Calculate the distance in bits between this range and another.
        /// </summary>
        /// <param name="other">The range to compare against.</param>
        public int GetDistanceInBits(AddressRange other)
        {
            return GetDistanceInBits(this, other);
        }

        public int FirstByteBitIndex()
        {
            return FirstByteBitIndex(BitIndex);
        }

        public AddressRange ExpandToByteBounds()
        {
            // Keeps the byte count but starts at the byte boundary. Example: BitIndex 7, BitCount
            // 2 gives bits [0,16).
            return new AddressRange(this.FirstByteBitIndex(), GetBitCount(ByteCount), AddressUnit.Bit);
        }

        public AddressRange ExpandToWordBounds(int wordSizeInBytes)
        {
            if (wordSizeInBytes <= 0)
                throw new ArgumentOutOfRangeException(nameof(wordSizeInBytes));

            // A range that is already word-aligned is returned as the same instance, not a copy.
            var answer = this;
            var wordSizeInBits = GetBitCount(wordSizeInBytes);
            if (answer.BitIndex % wordSizeInBits != 0 || answer.BitCount % wordSizeInBits != 0)
            {
                // Rounds the start down and the end up to word multiples. Example: word 4 bytes
                // (32 bits), bits [7,9) becomes [0,32).
                var newBitIndex = answer.BitIndex - answer.BitIndex % wordSizeInBits;
                var newEndBit = answer.EndBit;
                if (newEndBit % wordSizeInBits != 0)
                    newEndBit += wordSizeInBits - newEndBit % wordSizeInBits;
                answer = new MM(newBitIndex, newEndBit - newBitIndex, AddressUnit.Bit);
            }
            return answer;
        }

        public IEnumerable<MM> SplitOnByteBounds()
        {
            return SplitOnWordBounds(1, AddressUnit.Byte);
        }

        /// <summary>
        /// Walks backward from EndBit one word boundary at a time, clamping the first piece at
        /// BitIndex, then reverses. Pieces come out in ascending order and together cover the range
        /// exactly. Example: bits [4,20) with byte words gives [4,8), [8,16), [16,20).
        /// </summary>
        public IEnumerable<MM> SplitOnWordBounds(int wordSize, AddressUnit unitOfMeasurement = AddressUnit.Byte)
        {
            var wordSizeInBits = GetBitCount(wordSize, unitOfMeasurement);
            var answers = new List<MM>();
            var wordBitIndex = EndBit;
            do
            {
                // When the cursor sits exactly on a boundary, this returns the cursor itself. The
                // next step steps back one word so the loop still advances.
                int prevWordBitIndex = FirstWordBitIndex(wordBitIndex, wordSizeInBits);
                // if prevWordBitIndex == wordBitIndex (on boundary)
                // get previous word as the result
                if (prevWordBitIndex == wordBitIndex)
                {
                    prevWordBitIndex = FirstWordBitIndex(wordBitIndex - 1, wordSizeInBits);
                }
                if (prevWordBitIndex < BitIndex)
                {
                    prevWordBitIndex = BitIndex;
                }
                answers.Add(new MM(prevWordBitIndex, wordBitIndex - prevWordBitIndex, AddressUnit.Bit));
                wordBitIndex = prevWordBitIndex;
            } while (wordBitIndex > BitIndex);

            answers.Reverse();
            return answers;
        }

        public AddressRangeCollection ReverseEndianness(int? wordByteSize = null)
        {
            // Without a word size, the whole span from byte 0 to EndByte is treated as one word.
            // The range must not cross the word it falls in.
            var wordSizeInBytes = wordByteSize ?? EndByte;
            var firstWordByteIndex = (ByteIndex / wordSizeInBytes) * wordSizeInBytes;
            var endWordByteIndex = firstWordByteIndex + wordSizeInBytes;
            if (EndByte > endWordByteIndex)
            {
                throw new ArgumentException("Range must not span more than one word", "wordByteSize");
            }

            var answers = new AddressRangeCollection();
            for (var byteIndex = firstWordByteIndex; byteIndex < endWordByteIndex; ++byteIndex)
            {
                var byteBitIndex = GetBitCount(byteIndex);
                var byteEndBit = GetBitCount(byteIndex + 1);

                // it has a bitwise offset from where it starts in the word
                int shiftFromFirstByte = byteIndex - firstWordByteIndex;
                // Maps byte k of the word to byte (size - 1 - k). Example: in a 4-byte word, byte
                // 1 moves to byte 2, a shift of +1 byte or +8 bits.
                int reversedByteIndex = wordSizeInBytes - 1 - shiftFromFirstByte;
                int byteNumOfShifts = reversedByteIndex - shiftFromFirstByte;
                int bitNumOfShifts = GetBitCount(reversedByteIndex - shiftFromFirstByte);
                // Bit positions inside a byte are kept; only the byte moves. The first and last
                // partial bytes keep their in-byte bit range. Whole bytes in between move as full
                // bytes.
                if (BitIndex >= byteBitIndex && BitIndex < byteEndBit)
                {
                    // THE BEGINNING OF THE RANGE FITS INTO THE CURRENT BYTE
                    answers.Add(new MM(
                        index: BitIndex + bitNumOfShifts,
                        length: Math.Min(byteEndBit, EndBit) - BitIndex,
                        unitOfMeasurement: AddressUnit.Bit
                    ));
                }
                else if (EndBit > byteBitIndex && EndBit <= byteEndBit)
                {
                    // THE END OF THE RANGE FITS INTO THE CURRENT BYTE
                    answers.Add(new MM(
                        index: byteBitIndex + bitNumOfShifts,
                        length: Math.Min(byteEndBit, EndBit) - byteBitIndex,
                        unitOfMeasurement: AddressUnit.Bit
                    ));
                }
                else if (byteBitIndex >= BitIndex && byteEndBit <= EndBit)
                {
                    // THE CURRENT BYTE IS COMPLEATLY INSIDE THE CURRENT RANGE AND GETS FULLY INSERTED
                    answers.Add(new MM(
                        index: byteIndex + byteNumOfShifts,
                        length: 1,
                        unitOfMeasurement: AddressUnit.Byte
                    ));
                }
            }
            return answers;
        }

        public MM OffsetByBits(int numOfBits)
        {
            if (numOfBits == 0)
                return this;
            // The result must not go below bit 0. Zero returns this same instance.
            if (numOfBits + BitIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(numOfBits), numOfBits, "Cannot offset by more than the current BitIndex");
            return new MM(
                index: numOfBits + BitIndex,
                length: BitCount,
                unitOfMeasurement: AddressUnit.Bit
            );
        }

        public MM OffsetByBytes(int numOfBytes)
        {
            if (numOfBytes == 0)
                return this;
            // The check is in bytes against ByteIndex, while the shift is applied to BitIndex. The
            // bit offset within the byte is kept.
            if (numOfBytes + ByteIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(numOfBytes), numOfBytes, "Cannot offset by more than the current ByteIndex");
            return new MM(
                index: BitIndex + GetBitCount(numOfBytes),
                length: BitCount,
                unitOfMeasurement: AddressUnit.Bit
            );
        }

        /// <summary>
        /// Recalculate the range to align the relative address 0 with the first byte bit index.
        /// </summary>
        public MM Normalize()
        {
            // Moves the range so its first byte starts at 0. Only the in-byte bit offset remains.
            // Example: bits [19,25) becomes [3,9).
            return OffsetByBits(-this.FirstByteBitIndex());
        }

        /// <summary>
        /// Splits this range into potentially two sub-ranges at a given index.
        /// </summary>
        /// <param name="index">The relative address to split this range at.</param>
        /// <param name="unitOfMeasurement">The unit of measurement of the address parameter.</param>
        /// <returns>The split pieces of this range, or [this] if the range does not contain index.</returns>
        public IEnumerable<MM> SplitAt(int index, AddressUnit unitOfMeasurement = AddressUnit.Byte)
        {
            int numBits = GetBitCount(index, unitOfMeasurement);
            // An index at the start or outside the range returns the range unchanged. An index at
            // EndBit is also outside, so a split never yields an empty piece.
            if (!this.Contains(AddressUnit.Bit, numBits) || numBits == BitIndex)
                return new MM[] { this };
            return new MM[]
                {
                    new MM(
                        index: BitIndex,
                        length: numBits - BitIndex,
                        unitOfMeasurement: AddressUnit.Bit
                    ),
                    new MM(
                        index: numBits,
                        length: EndBit - numBits,
                        unitOfMeasurement: AddressUnit.Bit
                    ),
                };
        }

        /// <summary>
        /// Take this range and split it into a set of ranges of a fixed segment size.
        /// 
        /// Example: An address range with a bit index of 3 and a byte count of 12
        /// will result in a set of 4 new address ranges when provided a segmentation size of 4 bytes.
        /// 
        /// Result:
        /// Bit index 3, length = 32 (4 bytes)
        /// Bit index 35, length = 32 (4 bytes)
        /// Bit index 67, length = 32 (4 bytes)
        /// Bit index 99, length = 24 (3 bytes)
        /// </summary>
        /// <param name="segmentationSize">The preferred size of each segment.</param>
        /// <param name="unitOfMeasurement">The unit of measurement of the <paramref name="segmentationSize"/>.</param>
        /// <returns>An array of address ranges based on an original address range.</returns>
        public MM[] SplitIntoSegments(int segmentationSize, AddressUnit unitOfMeasurement = AddressUnit.Byte)
        {
            if (segmentationSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(segmentationSize));
            }

            // Convert the unitOfMeasurement to bits.
            int countInBits = GetBitCount(segmentationSize, unitOfMeasurement);

            // Calculate the number of segments
            int segmentCount = (int)Math.Ceiling((double)this.BitCount / (double)countInBits);
            var addressRanges = new MM[segmentCount];

            // Remaining bits after chopping off the processed sets.
            int remainingBits = this.BitCount;
            for (int x = 0; x < segmentCount; ++x)
            {
                int segmentIndexInBits = BitIndex + (x * countInBits);
                int segmentLengthInBits = Math.Min(remainingBits, countInBits);
                addressRanges[x] = new MM(segmentIndexInBits, segmentLengthInBits, AddressUnit.Bit);

                remainingBits -= segmentLengthInBits;
            }

            return addressRanges;
        }

        private static int FirstByteBitIndex(int bitIndex)
        {
            return FirstWordBitIndex(bitIndex, 8);
        }

        private static int FirstWordBitIndex(int bitIndex, int wordSizeInBits)
        {
            // Rounds down to a multiple of the word size. Valid only for non-negative input, which
            // the constructor guarantees.
            return bitIndex - (bitIndex % wordSizeInBits);
        }

        public static MM Combine(MM lhs, MM rhs)
        {
            if (lhs == null)
            {
                throw new ArgumentNullException(nameof(lhs));
            }

            if (rhs == null)
            {
                throw new ArgumentNullException(nameof(rhs));
            }

            var bitIndex = Math.Min(lhs.BitIndex, rhs.BitIndex);
            // Combine ignores gaps, so the result can cover bits that belong to neither input.
            var bitLength = Math.Max(lhs.EndBit, rhs.EndBit) - bitIndex;
            return new MM(bitIndex, bitLength, AddressUnit.Bit);
        }

        public static MM Intersect(MM lhs, MM rhs)
        {
            if (lhs == null)
            {
                throw new ArgumentNullException(nameof(lhs));
            }

            if (rhs == null)
            {
                throw new ArgumentNullException(nameof(rhs));
            }

            var bitIndex = Math.Max(lhs.BitIndex, rhs.BitIndex);
            var bitLength = Math.Min(lhs.EndBit, rhs.EndBit) - bitIndex;
            // Returns null when the ranges only touch or are disjoint. Callers must handle null.
            return bitLength <= 0 ? null : new MM(bitIndex, bitLength, AddressUnit.Bit);
        }

        /// <summary>
        /// Calculate the distance in bits between two ranges, negative distance means the ranges overlap.
        /// </summary>
        /// <param name="lhs">The left range.</param>
        /// <param name="rhs">The right range.</param>
        public static int GetDistanceInBits(AddressRange lhs, AddressRange rhs)
        {
            if (lhs == null)
            {
                throw new ArgumentNullException(nameof(lhs), "Value cannot be null");
            }

            if (rhs == null)
            {
                throw new ArgumentNullException(nameof(rhs), "Value cannot be null");
            }

            // Order comes from CompareTo, so equal ranges give 0. When ranges overlap the result
            // is negative or zero. Example: [0,8) and [4,12) give 4 - 8 = -4.
            var compare = lhs.CompareTo(rhs);
            if (compare < 0)
            {
                return rhs.BitIndex - lhs.EndBit;
            }
            if (compare > 0)
            {
                return lhs.BitIndex - rhs.EndBit;
            }
            return 0;
        }

        /// <summary>
        /// Subtracts the lefthand range from the righthand range. Accounts for
        /// the righthand range overlapping the lefthand range on either side.
        /// </summary>
        /// <param name="lhs">The lefthand range.</param>
        /// <param name="rhs">The righthand range</param>
        /// <returns>The difference (after removing the righthand range) of the lefthand range</returns>
        public static AddressRangeCollection Difference(MM lhs, MM rhs)
        {
            // No overlap
            if (!lhs.Overlaps(rhs))
            {
                return new AddressRangeCollection { lhs };
            }
            // Pair are identical, nothing remains
            else if (lhs == rhs)
            {
                return new AddressRangeCollection();
            }
            // x---y [x---y] [x-----y] [x------y]
            else if (rhs.BitIndex <= lhs.BitIndex)
            {
                // [x---y] x---y
                if (rhs.EndBit < lhs.EndBit)
                {
                    return new AddressRangeCollection
                    {
                        new MM(rhs.EndBit, lhs.EndBit - rhs.EndBit, AddressUnit.Bit),
                    };
                }
                // All of lhs is covered
                else
                {
                    return new AddressRangeCollection();
                }
            }
            // x---y x---y [x-----y] [x------y]
            // [x------y]
            else if (rhs.EndBit >= lhs.EndBit)
            {
                return new AddressRangeCollection
                {
                    new MM(lhs.BitIndex, rhs.BitIndex - lhs.BitIndex, AddressUnit.Bit),
                };
            }
            else
            {
                // rhs lies strictly inside lhs, which leaves a left piece and a right piece.
                return new AddressRangeCollection
                {
                    new MM(lhs.BitIndex, rhs.BitIndex - lhs.BitIndex, AddressUnit.Bit),
                    new MM(rhs.EndBit, lhs.EndBit - rhs.EndBit, AddressUnit.Bit),
                };
            }
        }

        /// <summary>
        /// Create an AddressRange from the first range of a bit mask of 4 byte word,
        /// e.g. mask of 0xFFFFFFC7 will yield a range with bit index 0 and bitlength 3.
        /// </summary>
        /// <param name="mask">Bitmask of the address ranges.</param>
        /// <param name="wordSizeInBytes">Size of tested word, must be a homogenous size.</param>
        /// <param name="byteOffset">Where in the memory is this word starting.</param>
        public static MM CreateFromBitMask(uint mask, int wordSizeInBytes = 4, int byteOffset = 0)
        {
            // Returns the lowest-addressed range. Returns null when the mask has no set bits
            // inside the word.
            var ranges = AddressRangeCollection.CreateFromBitMask(mask, wordSizeInBytes, byteOffset);
            return ranges?.FirstOrDefault();
        }

        /// <summary>
        /// Converts <paramref name="count"/> to size in bits based on <paramref name="unitOfMeasurement"/>
        /// </summary>
        /// <param name="count">The number of <paramref name="unitOfMeasurement"/> to convert to bits.</param>
        /// <param name="unitOfMeasurement">The unit of measurement of <paramref name="count"/>.</param>
        /// <returns>The converted bit count.</returns>
        public static int GetBitCount(int count, AddressUnit unitOfMeasurement)
        {
            if (count >= int.MaxValue / 8)
                throw new ArgumentOutOfRangeException(nameof(count), count, "Value too big for conversion");
            if (unitOfMeasurement == AddressUnit.Bit)
                return count;
            return count * 8;
        }

        /// <see cref="GetBitCount(int, AddressUnit)"/>
        /// <param name="byteCount">The size in bytes as a whole or partial integer.</param>
        /// <returns>The conversion to bits.</returns>
        public static int GetBitCount(int byteCount)
        {
            return GetBitCount(byteCount, AddressUnit.Byte);
        }

        /// <summary>
        /// Converts <paramref name="count"/> to size in bytes based on <paramref name="unitOfMeasurement"/>
        /// </summary>
        /// <param name="count">The number of <paramref name="unitOfMeasurement"/> to convert to bytes.</param>
        /// <param name="unitOfMeasurement">The unit of measurement of <paramref name="count"/>.</param>
        /// <returns>The converted byte count.</returns>
        public static int GetByteCount(int count, AddressUnit unitOfMeasurement)
        {
            if (unitOfMeasurement == AddressUnit.Byte)
                return count;
            return GetByteCount(count);
        }

        /// <summary>
        /// Converts <paramref name="bitCount" /> bit size to size in bytes.
        /// </summary>
        /// <param name="bitCount">The number of bits to convert to bytes.</param>
        /// <returns>The converted byte count.</returns>
        /// <remarks>This method returns the overflow value as an additional byte.</remarks>
        public static int GetByteCount(int bitCount)
        {
            return (bitCount + 7) / 8;
        }

        /// <summary>
        /// Converts <paramref name="byteCount" /> and <paramref name="bitCount" /> as a representation of a unit of measurement to a total number of bits
        /// </summary>
        /// <param name="byteCount">The number of bytes to convert to bits and add into the total.</param>
        /// <param name="bitCount">The number of bits to add into the total after the conversion</param>
        /// <returns>The total number of bits converted from both the <paramref name="byteCount" /> and <paramref name="bitCount" />byteCount</returns>
        public static int GetBitCount(int byteCount, int bitCount)
        {
            byteCount.ThrowIfLessThan(nameof(byteCount), 0);
            bitCount.ThrowIfLessThan(nameof(bitCount), 0);

            return (byteCount * 8) + bitCount;
        }
    }
}
