/*
 * Provides the shared machinery for real-valued parameters whose raw bits sit under a mask in one
 * memory word. The constructor turns the mask into address ranges relative to the word, optionally
 * byte-reversed, and a copy of them shifted to the parameter's byte offset. It also works out how
 * many bytes the mask spans. Decoding reads the word through those ranges and hands it to the
 * subclass's DecodeRawValue. Encoding asks the subclass for a raw word and slices its bytes into
 * one segment per range. All three value operations clamp to MinValue and MaxValue and report any
 * clamping through the callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// A real-valued parameter held in the masked bits of one memory word. Subclasses turn the raw
    /// word into a value and back (fixed point, floating point); this class places the word in
    /// memory, the way IntegerParameterDefinition does, and keeps values within their range.
    /// </summary>
    public abstract class DoubleParameterDefinition : ParameterDefinition<double>
    {
        private readonly int _byteOffset;
        private readonly int _byteSize;
        private readonly int _wordByteSize;
        private readonly bool _reverseEndianness;
        /// <summary>
        /// Ranges relative to the start of the word. They stay null when the mask yields no range.
        /// </summary>
        private readonly AddressRangeCollection _normalizedAddressRanges;
        /// <summary>
        /// The normalized ranges shifted by _byteOffset. They also stay null when the mask yields
        /// no range.
        /// </summary>
        private readonly AddressRangeCollection _addressRanges;
        /// <summary>
        /// The bit index after Normalize, which is what ReadWord receives.
        /// </summary>
        private readonly int _bitShiftWithinByte;

        protected DoubleParameterDefinition(
            int byteOffset,
            double minValue,
            double maxValue,
            byte integerBits,
            byte fractionalBits,
            bool signed,
            double defaultValue,
            int wordByteSize,
            uint mask,
            bool reverseEndianness,
            bool isReadOnly)
            : base(isReadOnly)
        {
            // Equal limits are allowed. The default value is not checked against them.
            if (minValue > maxValue)
            {
                throw new ArgumentException(
                    FormattableString.Invariant($"min value {minValue} must be less than max value {maxValue}"));
            }

            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue;
            IntegerBits = integerBits;
            FractionalBits = fractionalBits;
            Signed = signed;
            _byteOffset = byteOffset;
            _wordByteSize = wordByteSize;
            _reverseEndianness = reverseEndianness;

            // When this returns null, both range fields stay null and BitShiftWithinWord stays 0,
            // so DecodeValue and EncodeValue throw.
            var normalizedRange = AddressRange.CreateFromBitMask(mask, _wordByteSize);
            if (normalizedRange != null)
            {
                _normalizedAddressRanges = _reverseEndianness
                    ? normalizedRange.ReverseEndianness(_wordByteSize)
                    : new AddressRangeCollection(normalizedRange);
                BitShiftWithinWord = normalizedRange.BitIndex;
                _bitShiftWithinByte = normalizedRange.Normalize().BitIndex;
                _addressRanges = new AddressRangeCollection(_normalizedAddressRanges.Select(r => r.OffsetByBytes(_byteOffset)));
            }

            // Finds the fewest bytes whose bits hold the mask. For mask 0x0FF0: 0x0FF0 >= 0x100
            // gives 2, and 0x0FF0 < 0x10000 stops there. The long literal keeps the shift by 32
            // from wrapping, so 0xFFFFFFFF ends at 4 bytes. A zero mask gives 1.
            _byteSize = 1;
            while (mask >= 1L << (8 * _byteSize))
            {
                _byteSize++;
            }
        }

        public override double MinValue { get; }

        public override double MaxValue { get; }

        public override double DefaultValue { get; }

        public override int ByteOffset => _byteOffset;

        public override int ByteSize => _byteSize;

        public override int WordByteSize => _wordByteSize;

        public override int ElementCount => 1;

        /// <summary>
        /// Kept for subclasses' encoding. This class does not read it.
        /// </summary>
        protected byte IntegerBits { get; }

        protected byte FractionalBits { get; }

        protected bool Signed { get; }

        /// <summary>The index of the mask's lowest bit within the word.</summary>
        protected int BitShiftWithinWord { get; }

        /// <summary>Turns a raw word into a value; the word is still shifted to the mask's place when isShiftedWithinWord is set.</summary>
        protected abstract double DecodeRawValue(uint value, bool isShiftedWithinWord);

        /// <summary>Turns a value into a raw word shifted to the mask's place, masked when applyMask is set.</summary>
        protected abstract uint EncodeToRawValue(double value, bool applyMask);

        /// <summary>
        /// Decodes a raw word of 1 that is not shifted, which is the value step of one
        /// least-significant bit.
        /// </summary>
        protected override double GenerateQuantumValue() => DecodeRawValue(1, false);

        public override IEnumerable<AddressRange> GetAddressRanges() => _addressRanges;

        public override double DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange)
        {
            if (_normalizedAddressRanges == null)
            {
                throw new InvalidOperationException("Cannot read value of parameter with an empty mask.");
            }

            // Passing false next tells the subclass that the word read here is already shifted
            // down to bit 0.
            var value = memory.ReadWord(_normalizedAddressRanges, _byteOffset, _bitShiftWithinByte, _reverseEndianness);
            return ConstrainValue(DecodeRawValue(value, false), OutOfRangeOperation.Read, outOfRange);
        }

        public override IBufferSegment[] EncodeValue(double value, OutOfRangeCallback outOfRange)
        {
            if (_normalizedAddressRanges == null)
            {
                throw new InvalidOperationException("Cannot set value for parameter with an empty mask.");
            }

            // A read-only parameter produces no segments and triggers no callback. The empty-mask
            // check still comes first.
            if (IsReadOnly)
            {
                return new IBufferSegment[0];
            }

            // Clamps before encoding so the written word stays in range. The callback sees the
            // original value.
            value = ConstrainValue(value, OutOfRangeOperation.Set, outOfRange);
            // BitConverter.GetBytes yields four bytes in host order. On a little-endian host,
            // resizing keeps the low-order bytes: with a 2-byte word, raw 0x1230 gives 30 12 00
            // 00, which is cut to 30 12.
            var newBytes = BitConverter.GetBytes(EncodeToRawValue(value, false));
            if (_wordByteSize < newBytes.Length)
            {
                Array.Resize(ref newBytes, _wordByteSize);
            }

            // The reversal happens after truncation, so only the word's own bytes swap (30 12
            // becomes 12 30). This matches the ranges reversed in the constructor.
            if (_reverseEndianness)
            {
                Array.Reverse(newBytes);
            }

            // Each range copies its ByteCount bytes from its ByteIndex within the word and places
            // them at the absolute address.
            return _normalizedAddressRanges.Select(range =>
            {
                var outputBytes = new byte[range.ByteCount];
                Array.Copy(newBytes, range.ByteIndex, outputBytes, 0, range.ByteCount);
                return (IBufferSegment)new BufferSegment(range.OffsetByBytes(_byteOffset), outputBytes, true);
            }).ToArray();
        }

        /// <summary>
        /// The value is clamped, encoded with the mask, and decoded as a shifted word, which yields
        /// the value the encoding can actually hold. The second clamp catches a round trip that
        /// lands past a limit.
        /// </summary>
        public override double QuantizeValue(double value, OutOfRangeCallback outOfRangeCallback)
        {
            value = ConstrainValue(value, OutOfRangeOperation.Set, outOfRangeCallback);
            var decodedValue = DecodeRawValue(EncodeToRawValue(value, true), true);
            return ConstrainValue(decodedValue, OutOfRangeOperation.Set, outOfRangeCallback);
        }

        /// <summary>
        /// The invariant culture makes text parse the same way regardless of locale.
        /// </summary>
        public override double Cast(object obj) => Convert.ToDouble(obj, CultureInfo.InvariantCulture);

        /// <summary>
        /// A null callback is replaced with DiscardOutOfRangeEvent. With limits 0 and 10, a value
        /// of 12 reports 12 and returns 10. NaN fails both comparisons and passes through
        /// unchanged.
        /// </summary>
        private double ConstrainValue(double value, OutOfRangeOperation operation, OutOfRangeCallback outOfRangeCallback)
        {
            outOfRangeCallback ??= DiscardOutOfRangeEvent;
            if (value < MinValue)
            {
                outOfRangeCallback(this, operation, value, MinValue, MaxValue);
                return MinValue;
            }

            if (value > MaxValue)
            {
                outOfRangeCallback(this, operation, value, MinValue, MaxValue);
                return MaxValue;
            }

            return value;
        }
    }
}
