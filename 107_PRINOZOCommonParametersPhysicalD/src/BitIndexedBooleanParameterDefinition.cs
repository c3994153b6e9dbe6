/*
 * Boolean view over a one-bit UnsignedIntegerBitIndexedDefinition at the given byte offset and bit
 * index. Every size, address and codec call is forwarded, with false and true mapped to 0 and 1
 * and any nonzero raw value read as true. Range handling and out-of-range reports therefore come
 * from the wrapped definition, which InternalParameterDefinitions exposes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// A single-bit flag at a bit index within a byte, read as true when the bit is set.
    /// </summary>
    public class BitIndexedBooleanParameterDefinition : ParameterDefinition<bool>, IParameterDefinitionCollection
    {
        private readonly UnsignedIntegerBitIndexedDefinition _wrapped;

        public BitIndexedBooleanParameterDefinition(int byteOffset, byte mostSignificantBitIndex, bool isReadOnly = false, uint minValue = 0, uint maxValue = 1)
            : base(isReadOnly)
        {
            _wrapped = new UnsignedIntegerBitIndexedDefinition(byteOffset, mostSignificantBitIndex, 1, isReadOnly, minValue, maxValue);
        }

        public override bool MinValue => _wrapped.MinValue != 0;

        public override bool MaxValue => _wrapped.MaxValue != 0;

        public override bool DefaultValue => _wrapped.DefaultValue != 0;

        public override int ByteOffset => _wrapped.ByteOffset;

        public override int ByteSize => _wrapped.ByteSize;

        public override int WordByteSize => _wrapped.WordByteSize;

        public override int ElementCount => 1;

        /// <summary>Lets an out-of-range report from the wrapped definition be traced to this one.</summary>
        public IEnumerable<ParameterDefinition> InternalParameterDefinitions => new ParameterDefinition[] { _wrapped };

        public override IEnumerable<AddressRange> GetAddressRanges() => _wrapped.GetAddressRanges();

        public override bool DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange) => _wrapped.DecodeValue(memory, outOfRange) != 0;

        /// <summary>
        /// True encodes as 1u and false as 0u; checking either against minValue and maxValue is
        /// left to the wrapped definition.
        /// </summary>
        public override IBufferSegment[] EncodeValue(bool value, OutOfRangeCallback outOfRange) => _wrapped.EncodeValue(value ? 1u : 0u, outOfRange);

        /// <summary>
        /// The value is mapped to 0 or 1, quantized by the wrapped definition, and read back as
        /// true when the result is nonzero.
        /// </summary>
        public override bool QuantizeValue(bool value, OutOfRangeCallback outOfRangeCallback) => _wrapped.QuantizeValue(value ? 1u : 0u, outOfRangeCallback) != 0;

        /// <summary>
        /// Convert.ToBoolean turns numbers into true when nonzero and parses the strings True and
        /// False; any other string throws FormatException.
        /// </summary>
        public override bool Cast(object obj) => Convert.ToBoolean(obj, CultureInfo.InvariantCulture);
    }
}
