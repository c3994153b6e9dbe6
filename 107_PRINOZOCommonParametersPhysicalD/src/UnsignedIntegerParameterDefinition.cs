/*
 * Maps an unsigned 32-bit parameter to a 4-byte word at a byte offset, converting between
 * parameter values and stored raw values with a translator. DecodeValue reads the word, translates
 * it and clamps the result to MinValue..MaxValue. EncodeValue clamps, translates and emits the
 * bytes in machine order or reversed, and clamps are reported through the callback. QuantizeValue
 * runs encode then decode, and a quantum value is offered only for linear translators.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Translator;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public class UnsignedIntegerParameterDefinition : ParameterDefinition<uint>
    {
        public UnsignedIntegerParameterDefinition(int byteOffset,
                                                  uint minValue, uint maxValue, uint defaultValue = 0,
                                                  int memoryBlockWordSizeInBytes = 4, uint mask = UInt32.MaxValue, bool reverseEndianness = false,
                                                  bool isReadOnly = false,
                                                  int integerBits = 32,
                                                  ITranslator translator = null)
          : base(isReadOnly)
        {
            // Equal bounds are accepted; only a min above the max throws.
            if (minValue > maxValue)
            {
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Parameter min value {0} must be less than max value {1}.", minValue, maxValue));
            }
            // Word size, mask and integer bits accept only their default values, so every instance
            // covers a full 4-byte, 32-bit word.
            if (memoryBlockWordSizeInBytes != 4)
            {
                throw new ArgumentOutOfRangeException(nameof(memoryBlockWordSizeInBytes), string.Format(System.Globalization.CultureInfo.InvariantCulture, "Word byte size {0} is unsupported.", memoryBlockWordSizeInBytes));
            }
            if (mask != uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(mask), string.Format(System.Globalization.CultureInfo.InvariantCulture, "Mask value {0} is unsupported.", mask));
            }
            if (integerBits != 32)
            {
                throw new ArgumentOutOfRangeException(nameof(integerBits), string.Format(System.Globalization.CultureInfo.InvariantCulture, "Integer bits value {0} is unsupported.", integerBits));
            }
            // A null translator passes this check and is replaced by IdentityTranslator.Common
            // below.
            if ((translator is not null) && translator.ImpliedNegative)
            {
                throw new ArgumentException("Unsigned integer parameter translators cannot have implied negatives.", nameof(translator));
            }
            DefaultValue = defaultValue;
            MinValue = minValue;
            MaxValue = maxValue;
            // ByteOffset, ByteSize and WordByteSize all come from this range, so the latter two
            // are 4.
            _byteRange = new AddressRange(byteOffset, memoryBlockWordSizeInBytes, AddressUnit.Byte);
            _reverseEndianness = reverseEndianness;
            _translator = translator ?? IdentityTranslator.Common;
        }

        public override int ElementCount { get; } = 1;

        public override uint MinValue { get; }
        public override uint MaxValue { get; }
        public override uint DefaultValue { get; }

        public override bool HasQuantumValue => _translator.IsLinear;

        /// <summary>
        /// Translates a raw value of 1, giving the parameter-space size of one raw step.
        /// </summary>
        protected override uint GenerateQuantumValue()
        {
            return DecodeRawValue(1);
        }

        public override int ByteOffset => _byteRange.ByteIndex;
        public override int ByteSize => _byteRange.ByteCount;
        public override int WordByteSize => _byteRange.ByteCount;

        public override uint DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange)
        {
            outOfRange = outOfRange ?? DiscardOutOfRangeEvent;
            // The range check below applies to the translated value, not to the raw word.
            var result = memory.ReadWord(_byteRange, 0, 0, _reverseEndianness);

            result = DecodeRawValue(result);

            if (result > MaxValue)
            {
                outOfRange(this, OutOfRangeOperation.Read, result, MinValue, MaxValue);
                result = MaxValue;
            }
            else if (result < MinValue)
            {
                outOfRange(this, OutOfRangeOperation.Read, result, MinValue, MaxValue);
                result = MinValue;
            }
            return result;
        }

        private uint DecodeRawValue(uint result)
        {
            return _translator.DspToParam(result).ToMobileCompliantUInt();
        }

        public override IBufferSegment[] EncodeValue(uint value, OutOfRangeCallback outOfRange)
        {
            // Read-only definitions produce no segments and no callback.
            if (IsReadOnly)
            {
                return new IBufferSegment[0];
            }
            outOfRange = outOfRange ?? DiscardOutOfRangeEvent;

            if (value > MaxValue)
            {
                outOfRange(this, OutOfRangeOperation.Set, value, MinValue, MaxValue);
                value = MaxValue;
            }
            else if (value < MinValue)
            {
                outOfRange(this, OutOfRangeOperation.Set, value, MinValue, MaxValue);
                value = MinValue;
            }

            // Clamps before translating, as DecodeValue clamps after translating, so MinValue and
            // MaxValue are checked against the caller's input, not the translated value.
            value = _translator.ParamToDsp(value).ToMobileCompliantUInt();

            // BitConverter follows the machine's byte order, so on a little-endian machine
            // 0x01020304 gives 04 03 02 01, and reversing gives 01 02 03 04.
            var bytes = BitConverter.GetBytes(value);
            if (_reverseEndianness)
            {
                Array.Reverse(bytes);
            }

            // One segment covers the whole 4-byte range.
            return new IBufferSegment[] { new BufferSegment(_byteRange, bytes, true) };
        }

        public override uint QuantizeValue(uint value, OutOfRangeCallback outOfRangeCallback)
        {
            // The result passes through ParamToDsp and back through DspToParam, with clamping on
            // both sides, so it differs from the input wherever the translator's conversions lose
            // precision.
            var encodedValue = EncodeValue(value, outOfRangeCallback);
            IRandomAccessBuffer buffer = new ArrayBackedRandomAccessBuffer(encodedValue);
            return DecodeValue(buffer, outOfRangeCallback);
        }

        /// <summary>
        /// Converts with the invariant culture; out-of-range or unparsable input makes
        /// Convert.ToUInt32 throw.
        /// </summary>
        public override uint Cast(object obj) => Convert.ToUInt32(obj, System.Globalization.CultureInfo.InvariantCulture);

        private readonly AddressRange _byteRange;
        private readonly bool _reverseEndianness;
        private readonly ITranslator _translator;
    }
}
