namespace PRINOZO.FCP.Protocols.Piccolo
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Packs values most-significant-bit first into bytes; bits past the current bit count in the
    /// last byte are always kept zero so later appends can OR into them.
    /// </summary>
    public class BitStream : IBitStream
    {
        private const int BitsPerByte = 8;
        /// <summary>
        /// Starts with one zero byte so the first append has a last byte to OR into; an empty
        /// stream therefore still reports one byte.
        /// </summary>
        private readonly List<byte> _stream = new List<byte> { 0 };
        private int _bitCount;

        public BitStream()
        {
        }

        public BitStream(uint bitValues, int bitCount)
        {
            bitCount.ThrowIfOutOfBounds(nameof(bitCount), 1, 31);

            this.AppendBits(bitValues, bitCount);
        }

        public IReadOnlyList<byte> Stream
        {
            get { return this._stream; }
        }

        /// <summary>
        /// Appends a the specified number of bits from the source to this bit stream.
        /// </summary>
        /// <param name="sourceBitValues">The source to copy bits from.</param>
        /// <param name="sourceStartBitIndex">The index of the first bit to copy into this bit stream.</param>
        /// <param name="bitCount">The number of bits to add from the source.</param>
        public void AppendBits(byte[] sourceBitValues, int sourceStartBitIndex, int bitCount)
        {
            sourceBitValues.ThrowIfNull(nameof(sourceBitValues));
            sourceStartBitIndex.ThrowIfOutOfBounds(
                nameof(sourceStartBitIndex),
                0,
                (BitStream.BitsPerByte * sourceBitValues.Length) - 1);
            bitCount.ThrowIfLessThan(nameof(bitCount), 1);

            if (sourceStartBitIndex + bitCount > BitsPerByte * sourceBitValues.Length)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bitCount),
                    FormattableString.Invariant($"Cannot append {bitCount} bits starting at bit index {sourceStartBitIndex} when only {BitsPerByte * sourceBitValues.Length} bits were provided."));
            }

            // Index of the byte that will hold the last appended bit; e.g. 5 bits present plus 12
            // added gives (5 + 12 - 1) / 8 = 2.
            int targetLastByteIndex = (this._bitCount + bitCount - 1) / BitsPerByte;
            for (int i = this._stream.Count; i <= targetLastByteIndex; i++)
            {
                this._stream.Add(0);
            }

            // Positive when the source bits must move right to land at the write position,
            // negative when they must move left; e.g. 3 bits present and source start bit 5 gives
            // -2, a left shift by 2.
            int shiftOffset = this._bitCount % BitStream.BitsPerByte
                              - sourceStartBitIndex % BitStream.BitsPerByte;
            int lastSourceBitIndex = sourceStartBitIndex + bitCount - 1; // the index of the bit at the end of the range being added; inclusive
            int firstSourceByteIndex = sourceStartBitIndex / BitStream.BitsPerByte;
            int lastSourceByteIndex = lastSourceBitIndex / BitStream.BitsPerByte;
            int firstTargetByteIndex = this._bitCount / BitStream.BitsPerByte;

            // Counts source bytes touched, including partial first and last bytes, so the shift
            // loops visit each one.
            int sourceBytesToCopy = lastSourceByteIndex - firstSourceByteIndex + 1; // includes partially copied bytes in result
            if (shiftOffset >= 0)
            {
                this.ShiftSourceRight(sourceBitValues, shiftOffset, sourceBytesToCopy, firstSourceByteIndex, firstTargetByteIndex, targetLastByteIndex);
            }
            else
            {
                this.ShiftSourceLeft(sourceBitValues, -shiftOffset, sourceBytesToCopy, firstSourceByteIndex, firstTargetByteIndex);
            }

            // The count is raised before clearing so the mask trims stray source bits beyond the
            // new end.
            this._bitCount += bitCount;
            this.ClearRightmostBitsOfLastByte();
        }

        /// <summary>
        /// Each source byte is shifted left into its own target byte, and its high bits spill into
        /// the previous target byte.
        /// </summary>
        private void ShiftSourceLeft(byte[] sourceBitValues, int leftBitShift, int sourceBytesToCopy, int sourceStartByteIndex, int targetStartByteIndex)
        {
            int secondBitShift = BitStream.BitsPerByte - leftBitShift;
            for (int i = 0; i < sourceBytesToCopy; i++)
            {
                int sourceByteIndex = sourceStartByteIndex + i;
                int targetByteIndex = targetStartByteIndex + i;
                byte shiftedSource = (byte)(sourceBitValues[sourceByteIndex] << leftBitShift);

                // In the first byte the mask keeps only the free low bits, so bits already written
                // to the stream are left as they are.
                if (i == 0)
                {
                    // Clear any bits which overlap an existing target value.
                    byte rightMostBits = BitStream.GetRightmostBits(BitsPerByte - (this._bitCount % BitsPerByte));
                    shiftedSource &= rightMostBits;
                }
                else
                {
                    // Add the left side of the source shifted to the right.
                    byte shiftedRightSource = (byte)(sourceBitValues[sourceByteIndex] >> secondBitShift);
                    this._stream[targetByteIndex - 1] |= shiftedRightSource;

                    // A source byte whose bits all fit in the previous target byte has no byte of
                    // its own to write into, so the loop stops.
                    if (targetByteIndex >= this._stream.Count)
                    {
                        break;
                    }
                }

                this._stream[targetByteIndex] |= shiftedSource;
            }
        }

        /// <summary>
        /// Each source byte is shifted right into its target byte, and the bits pushed out on the
        /// right are carried into the next target byte.
        /// </summary>
        private void ShiftSourceRight(byte[] sourceBitValues, int rightBitShift, int sourceBytesToCopy, int sourceStartByteIndex, int targetStartByteIndex, int targetLastByteIndex)
        {
            int secondBitShift = BitStream.BitsPerByte - rightBitShift;
            byte bitsLeftFromLastByte = 0;
            for (int i = 0; i < sourceBytesToCopy; i++)
            {
                int sourceByteIndex = sourceStartByteIndex + i;
                int targetByteIndex = targetStartByteIndex + i;
                byte shiftedSource = (byte)(sourceBitValues[sourceByteIndex] >> rightBitShift);
                this._stream[targetByteIndex] |= bitsLeftFromLastByte;

                if (i == 0)
                {
                    // Clear any bits which overlap an existing target value.
                    byte rightMostBits = BitStream.GetRightmostBits(BitsPerByte - (this._bitCount % BitsPerByte));
                    shiftedSource &= rightMostBits;
                }

                // The last target byte has nowhere to carry into, so the carry is dropped there.
                if (targetByteIndex >= targetLastByteIndex)
                {
                    bitsLeftFromLastByte = 0;
                }
                else
                {
                    bitsLeftFromLastByte = (byte)(sourceBitValues[sourceByteIndex] << secondBitShift);
                }

                this._stream[targetByteIndex] |= shiftedSource;
            }

            // Writes the carry that is still pending when the loop ends; it is zero when the loop
            // reached the last target byte.
            this._stream[targetLastByteIndex] |= bitsLeftFromLastByte;
        }

        /// <summary>
        /// Appends the low bitCount bits of bitValues, most significant first; for example 0b101
        /// with 3 bits adds 1, 0, 1.
        /// </summary>
        public void AppendBits(uint bitValues, int bitCount)
        {
            bitCount.ThrowIfOutOfBounds(nameof(bitCount), 1, 32);

            // Because the stream starts with one byte, bit count 0 gives index 0 and is handled as
            // a partly filled byte with 8 bits free.
            int lastByteIndex = this._bitCount / BitsPerByte;
            int bitsFreeLastByte;
            if ((this._bitCount % BitsPerByte == 0) && (this._bitCount != 0))
            {
                // No bits are free on the last byte
                bitsFreeLastByte = 0;
            }
            else
            {
                if (this._bitCount < BitsPerByte)
                {
                    // There are bits set on the last byte but they don't fill a whole byte.
                    bitsFreeLastByte = BitsPerByte - this._bitCount;
                }
                else
                {
                    // There are bits set on the last byte but they don't fill a whole byte.
                    bitsFreeLastByte = BitsPerByte - (this._bitCount % BitsPerByte);
                }
            }

            if (bitsFreeLastByte == 0)
            {
                // i.e. this._bitCount is a non-zero multiple of 8.
                // In this case, we can just append the bytes directly or add whole unset bytes if bitValues is 0.
                int bytesNeeded = (int)Math.Ceiling((decimal)(bitCount - bitsFreeLastByte) / BitsPerByte);
                // BitConverter gives little-endian bytes on common platforms; reversing puts the
                // most significant byte first.
                byte[] bitValueBytes = BitConverter.GetBytes(bitValues).Reverse().ToArray();
                for (int i = 0; i < bytesNeeded; i++)
                {
                    this._stream.Add(bitValueBytes[i]);
                }
            }
            else if (bitCount <= bitsFreeLastByte)
            {
                // Write into an existing byte.
                int rightShift = BitsPerByte - bitsFreeLastByte;
                // Moves the value right past the bits already used so it lines up with the free
                // part of the last byte.
                bitValues >>= rightShift;
                byte[] bitValueBytes = BitConverter.GetBytes(bitValues).Reverse().ToArray();
                this._stream[lastByteIndex] |= bitValueBytes[0];
            }
            else
            {
                // Append more bytes and write into a new one as required.
                int rightShift = BitsPerByte - bitsFreeLastByte;
                int bytesNeeded = (int)Math.Ceiling((decimal)(bitCount - bitsFreeLastByte) / BitsPerByte);
                ulong shiftedValues = ((ulong)bitValues << 32) >> rightShift;
                byte[] bitValueBytes = BitConverter.GetBytes(shiftedValues).Reverse().ToArray();
                this._stream[lastByteIndex] |= bitValueBytes[0];
                // Copies bytesNeeded further bytes after the first, so up to 5 bytes are read from
                // the 8-byte array.
                for (int i = 1; i <= bytesNeeded; i++)
                {
                    this._stream.Add(bitValueBytes[i]);
                }
            }

            this._bitCount += bitCount;
            // When the count is a whole number of bytes there are no padding bits left to clear.
            if (this._bitCount % BitsPerByte > 0)
            {
                this.ClearRightmostBitsOfLastByte();
            }
        }

        /// <summary>
        /// Renders every nibble as 4 binary digits joined by underscores, e.g. 0xA5 becomes
        /// "1010_0101".
        /// </summary>
        public override string ToString()
        {
            string hexString = BitConverter
                .ToString(this._stream.ToArray())
                .Replace("-", string.Empty);
            return string.Join(
                "_",
                hexString.Select(
                    c => Convert.ToString(Convert.ToInt32(c.ToString(CultureInfo.InvariantCulture), 16), 2)
                            .PadLeft(4, '0')));
        }

        private void ClearRightmostBitsOfLastByte()
        {
            // Get the inverse of the rightmost bits.
            byte clearLastByteMask = (byte)~BitStream.GetRightmostBits((BitStream.BitsPerByte - (this._bitCount % BitStream.BitsPerByte)) % BitStream.BitsPerByte);
            this._stream[this._stream.Count - 1] &= clearLastByteMask;
        }

        /// <summary>
        /// Gets a byte represent a certain number of right most bits set on an empty byte.
        /// Used to clear rightmost bits such as padding.
        /// </summary>
        /// <param name="bitCount">
        /// The number of rightmost bits to set in the resultant byte.
        /// </param>
        /// <returns>
        /// A  byte representing one or more rightmost ones.
        /// </returns>
        private static byte GetRightmostBits(int bitCount)
        {
            // Builds a mask of bitCount low ones; e.g. 3 gives 0b0000_0111, and 8 gives 0xFF after
            // truncation.
            return (byte)((1 << bitCount) - 1);
        }
    }
}
