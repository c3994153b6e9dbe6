/*
 * Exposes a byte-valued parameter by handing every operation to an inner integer definition built
 * from the same layout arguments. Values widen to the integer type on the way in and are cast back
 * to byte on the way out. Range checks, quantization, memory placement and out-of-range reporting
 * all happen in the wrapped definition, so this class holds no state of its own beyond that one
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// A byte (an enumeration index) held in the masked bits of a memory word, read and written as
    /// an unsigned integer parameter.
    /// </summary>
    public class ByteParameterDefinition : ParameterDefinition<byte>, IParameterDefinitionCollection
    {
        /// <summary>
        /// Holds the whole behaviour. Every override below reads from or delegates to it.
        /// </summary>
        private readonly IntegerParameterDefinition _wrapped;

        /// <summary>
        /// Each argument is passed through unchanged. The byte limits and default widen implicitly
        /// for the inner definition.
        /// </summary>
        public ByteParameterDefinition(int byteOffset, byte minValue, byte maxValue, byte defaultValue, int wordByteSize, uint mask, bool reverseEndianness = false, bool isReadOnly = false, int integerBits = 8)
            : base(isReadOnly)
        {
            _wrapped = new IntegerParameterDefinition(byteOffset, minValue, maxValue, false, defaultValue, wordByteSize, mask, reverseEndianness, isReadOnly, integerBits);
        }

        /// <summary>
        /// A narrowing cast back to byte. The limits were supplied as bytes, so they fit.
        /// </summary>
        public override byte MinValue => (byte)_wrapped.MinValue;

        public override byte MaxValue => (byte)_wrapped.MaxValue;

        public override byte DefaultValue => (byte)_wrapped.DefaultValue;

        public override bool HasQuantumValue => _wrapped.HasQuantumValue;

        protected override byte GenerateQuantumValue() => (byte)_wrapped.QuantumValue;

        public override int ByteOffset => _wrapped.ByteOffset;

        public override int ByteSize => _wrapped.ByteSize;

        public override int WordByteSize => _wrapped.WordByteSize;

        /// <summary>
        /// A byte parameter always occupies a single element.
        /// </summary>
        public override int ElementCount => 1;

        /// <summary>Lets an out-of-range report from the wrapped definition be traced to this one.</summary>
        public IEnumerable<ParameterDefinition> InternalParameterDefinitions => new ParameterDefinition[] { _wrapped };

        public override IEnumerable<AddressRange> GetAddressRanges() => _wrapped.GetAddressRanges();

        /// <summary>
        /// The wrapped definition reads and range-checks the value before the cast narrows it. Its
        /// out-of-range reports name the wrapped definition rather than this one.
        /// </summary>
        public override byte DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange) => (byte)_wrapped.DecodeValue(memory, outOfRange);

        /// <summary>
        /// The byte widens implicitly, and the inner definition's segments are returned as they
        /// are.
        /// </summary>
        public override IBufferSegment[] EncodeValue(byte value, OutOfRangeCallback outOfRange) => _wrapped.EncodeValue(value, outOfRange);

        public override byte QuantizeValue(byte value, OutOfRangeCallback outOfRangeCallback) => (byte)_wrapped.QuantizeValue(value, outOfRangeCallback);

        /// <summary>
        /// Convert.ToByte with the invariant culture parses strings the same way in every locale.
        /// It throws OverflowException for values outside 0 to 255 and FormatException for
        /// non-numeric text.
        /// </summary>
        public override byte Cast(object obj) => Convert.ToByte(obj, CultureInfo.InvariantCulture);
    }
}
