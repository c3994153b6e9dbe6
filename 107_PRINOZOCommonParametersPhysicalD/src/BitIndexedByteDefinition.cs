/*
 * Byte view over an eight-bit UnsignedIntegerBitIndexedDefinition at mostSignificantBitIndex of
 * the byte at byteOffset. Sizes, address ranges and the decode, encode and quantize calls are
 * forwarded, with the uint results narrowed to byte. The wrapped limits are byte.MinValue and
 * byte.MaxValue, so the full 0 to 255 range is accepted, and DefaultValue is 0.
 * InternalParameterDefinitions exposes the wrapped definition for out-of-range reporting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// Eight bits starting at a bit index within a byte, possibly running on into the next byte.
    /// </summary>
    public class BitIndexedByteDefinition : ParameterDefinition<byte>, IParameterDefinitionCollection
    {
        private readonly UnsignedIntegerBitIndexedDefinition _wrapped;

        public BitIndexedByteDefinition(int byteOffset, byte mostSignificantBitIndex, bool isReadOnly = false)
            : base(isReadOnly)
        {
            _wrapped = new UnsignedIntegerBitIndexedDefinition(byteOffset, mostSignificantBitIndex, 8, isReadOnly, byte.MinValue, byte.MaxValue);
        }

        public override byte MinValue => byte.MinValue;

        public override byte MaxValue => byte.MaxValue;

        public override byte DefaultValue => byte.MinValue;

        public override int ByteOffset => _wrapped.ByteOffset;

        public override int ByteSize => _wrapped.ByteSize;

        public override int WordByteSize => _wrapped.WordByteSize;

        public override int ElementCount => 1;

        /// <summary>Lets an out-of-range report from the wrapped definition be traced to this one.</summary>
        public IEnumerable<ParameterDefinition> InternalParameterDefinitions => new ParameterDefinition[] { _wrapped };

        public override IEnumerable<AddressRange> GetAddressRanges() => _wrapped.GetAddressRanges();

        public override byte DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange) => (byte)_wrapped.DecodeValue(memory, outOfRange);

        /// <summary>
        /// The byte widens implicitly to uint, so every input lies within the wrapped limits of 0
        /// to 255.
        /// </summary>
        public override IBufferSegment[] EncodeValue(byte value, OutOfRangeCallback outOfRange) => _wrapped.EncodeValue(value, outOfRange);

        public override byte QuantizeValue(byte value, OutOfRangeCallback outOfRangeCallback) => (byte)_wrapped.QuantizeValue(value, outOfRangeCallback);

        /// <summary>
        /// Convert.ToByte throws OverflowException for numbers outside 0 to 255 instead of wrapping
        /// them.
        /// </summary>
        public override byte Cast(object obj) => Convert.ToByte(obj, CultureInfo.InvariantCulture);
    }
}
