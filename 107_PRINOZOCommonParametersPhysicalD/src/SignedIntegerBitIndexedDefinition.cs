using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    ///     Represents a signed integer parameter bit-indexed into an MDA memory block.
    /// </summary>
    public class SignedIntegerBitIndexedDefinition : ParameterDefinition<int>
    {
        private readonly int _byteOffset;
        private readonly List<byte> _masks = new List<byte>();
        private readonly List<int> _leftShifts = new List<int>();
        private readonly int _integerBits;
        private readonly List<AddressRange> _bitRanges = new List<AddressRange>();
        private readonly int _mostSignificantBitIndex;
        private AddressRangeCollection? _consolidatedBitRanges;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignedIntegerBitIndexedDefinition"/> class.
        /// </summary>
        /// <param name="byteOffset">The physical byte-offset within the MDA memory block of the first byte of this parameter.</param>
        /// <param name="mostSignificantBitIndex">The bit-offset within the first byte associated with the most significant bit of this parameter.</param>
        /// <param name="integerBits">The number of bits (excluding the sign bit) used to represent this parameter.</param>
        /// <param name="minValue">The <see cref="MinValue"/>.</param>
        /// <param name="maxValue">The <see cref="MaxValue"/>.</param>
        /// <param name="isReadOnly">Determines whether or not the parameter supports writes.</param>
        /// <param name="defaultValue">An optional, non-default value for the default value for this parameter.</param>
        public SignedIntegerBitIndexedDefinition(int byteOffset, byte mostSignificantBitIndex, byte integerBits, int minValue, int maxValue, bool isReadOnly = false, int? defaultValue = null)
            : base(isReadOnly)
        {
            if (mostSignificantBitIndex > 7)
            {
                throw new ArgumentOutOfRangeException(nameof(mostSignificantBitIndex), mostSignificantBitIndex, "Value must not be greater than 7");
            }
            else if (minValue > maxValue)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot define a signed integer with a minimum value ({minValue}) greater than its maximum value ({maxValue})."));
            }

            if (defaultValue is null)
            {
                defaultValue = minValue;
            }
            else if (defaultValue < minValue || defaultValue > maxValue)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The specified default value of {defaultValue} is outside the range of [{minValue}, {maxValue}]."));
            }

            this._mostSignificantBitIndex = mostSignificantBitIndex;
            // At least one magnitude bit is required; a single bit would hold only the sign.
            this._integerBits = integerBits.ThrowIfLessThan(nameof(integerBits), 1);

            // With n magnitude bits plus a sign, the range is -2^n to 2^n - 1; for 3 bits, -8 to
            // 7.
            int magnitude = (int)this._integerBits.RaiseTwoToPower();
            int minPossibleValue = -magnitude;
            int maxPossibleValue = magnitude - 1;

            int bits = integerBits + 1;
            if (maxValue > maxPossibleValue)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The specified maximum value, {maxValue}, is greater than {maxPossibleValue}, which is the maximum possible value of a {bits}-bit signed integer."));
            }

            if (minValue < minPossibleValue)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The specified minimum value, {minValue}, is less than {minPossibleValue}, which is the minimum possible value of a {bits}-bit signed integer."));
            }

            // The check comes after the range checks, so a value range too large for the width is
            // reported first.
            if (integerBits > 7)
            {
                throw new NotSupportedException($"{nameof(SignedIntegerBitIndexedDefinition)} does not yet support signed integer MDA parameters larger than 8 bits.");
            }

            // From here on the index counts from the top of the byte, so bit 7 becomes 0 and bit 0
            // becomes 7.
            mostSignificantBitIndex = (byte)(7 - mostSignificantBitIndex);
            this._byteOffset = byteOffset;

            // will contain the number of shifts for subsequent bytes in calculating the value
            int shiftAmount = 0;
            int bitsLeft = bits;
            int wordByteSize = 0;
            // Each pass covers one byte: the bits below the top-counted start, limited by the bits
            // still needed.
            while (bitsLeft > 0)
            {
                byte msbiForByte = mostSignificantBitIndex;
                shiftAmount += 8 - msbiForByte;

                int bitSize = msbiForByte + Math.Min(8 - msbiForByte, bitsLeft);
                this._leftShifts.Add(bits - shiftAmount);
                // The range starts at the first stored bit inside the byte and spans only the
                // stored bits. Example: offset 0, index 5 (now 2), 3 magnitude bits: bitSize 6,
                // range starts at bit 2 with length 4.
                this._bitRanges.Add(new AddressRange(((this._byteOffset + wordByteSize) * 8) + 8 - bitSize, bitSize - msbiForByte, AddressUnit.Bit));

                // the complicated math accounts for msbiForByte being deducted from both the amount of bits need,
                // as well as MaskedBitsAvailable
                this._masks.Add((byte)((byte.MaxValue >> msbiForByte) & (byte)(byte.MaxValue << (8 - bitSize))));

                bitsLeft -= bitSize - msbiForByte;
                mostSignificantBitIndex = 0;
                wordByteSize++;
            }

            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.DefaultValue = (int)defaultValue;
        }

        private AddressRangeCollection ConsolidatedBitRanges => this._consolidatedBitRanges ??= new AddressRangeCollection(this._bitRanges);

        /// <inheritdoc/>
        public override int MinValue { get; }

        /// <inheritdoc/>
        public override int MaxValue { get; }

        /// <inheritdoc/>
        public override int DefaultValue { get; }

        /// <inheritdoc/>
        public override int ElementCount => 1;

        /// <inheritdoc/>
        public override IEnumerable<AddressRange> GetAddressRanges() => this.ConsolidatedBitRanges;

        /// <inheritdoc/>
        public override int DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange)
        {
            // A null callback is replaced so that out-of-range reads are still clamped without
            // reporting.
            outOfRange ??= DiscardOutOfRangeEvent;

            int result = 0;

            var bitSegments = memory.Read(this.ConsolidatedBitRanges);

            // Combines the masked bits of each byte so that the sign bit lands at bit position
            // integerBits before sign-extending.
            int shiftedSum = 0;
            for (int i = 0; i < this._masks.Count; i++)
            {
                shiftedSum |= Shift(bitSegments[i] & this._masks[i], this._leftShifts[i]);
            }

            var negativeMarker = 1 << this._integerBits;
            if ((shiftedSum & negativeMarker) != 0)
            {
                // Two's complement: the sign bit counts as -2^n. Example with 3 bits: 0b1010 gives
                // -8 + 2 = -6.
                result = (-1 * negativeMarker) + (shiftedSum & ~negativeMarker);
            }
            else
            {
                result = shiftedSum;
            }

            // Stored values outside the declared range are reported and then clamped instead of
            // being returned as they are.
            if (result > this.MaxValue)
            {
                outOfRange(this, OutOfRangeOperation.Read, result, this.MinValue, this.MaxValue);
                result = this.MaxValue;
            }
            else if (result < this.MinValue)
            {
                outOfRange(this, OutOfRangeOperation.Read, result, this.MinValue, this.MaxValue);
                result = this.MinValue;
            }

            return result;
        }

        /// <inheritdoc/>
        public override IBufferSegment[] EncodeValue(int value, OutOfRangeCallback outOfRange)
        {
            // A read-only parameter produces no segments, so nothing is written and the value is
            // not checked.
            if (this.IsReadOnly)
            {
                return Array.Empty<IBufferSegment>();
            }

            outOfRange ??= DiscardOutOfRangeEvent;

            if (value > this.MaxValue)
            {
                outOfRange(this, OutOfRangeOperation.Set, value, this.MinValue, this.MaxValue);
                value = this.MaxValue;
            }
            else if (value < this.MinValue)
            {
                outOfRange(this, OutOfRangeOperation.Set, value, this.MinValue, this.MaxValue);
                value = this.MinValue;
            }

            // Each byte range is written with its part of the value's bits, moved into position and masked.
            int bitPattern = value & ((1 << (this._integerBits + 1)) - 1);
            var segments = new IBufferSegment[this._bitRanges.Count];
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = new BufferSegment(this._bitRanges[i], new byte[] { (byte)(Shift(bitPattern, -this._leftShifts[i]) & this._masks[i]) });
            }

            return segments;
        }

        private static int Shift(int value, int leftShift)
        {
            return leftShift >= 0 ? value << leftShift : value >> -leftShift;
        }

        /// <inheritdoc/>
        public override int QuantizeValue(int value, OutOfRangeCallback? outOfRangeCallback)
        {
            // Quantizing is an encode and decode round trip, so the result is what a later read
            // would give, clamping included.
            IRandomAccessBuffer memory = new ArrayBackedRandomAccessBuffer(this.EncodeValue(value, outOfRangeCallback));
            return this.DecodeValue(memory, outOfRangeCallback);
        }

        /// <inheritdoc/>
        public override int ByteOffset => this._byteOffset;

        /// <inheritdoc/>
        public override int ByteSize => this._masks.Count;

        /// <inheritdoc/>
        public override int WordByteSize => 1;

        /// <inheritdoc/>
        public override int Cast(object obj)
        {
            return Convert.ToInt32(obj, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
