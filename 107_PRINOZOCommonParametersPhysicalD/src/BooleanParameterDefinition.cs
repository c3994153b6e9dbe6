using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// A flag held in the masked bits of a memory word: an unsigned integer parameter read as true
    /// when it is not zero and written as 1 or 0.
    /// </summary>
    public class BooleanParameterDefinition : ParameterDefinition<bool>, IParameterDefinitionCollection
    {
        private readonly IntegerParameterDefinition _wrapped;

        public BooleanParameterDefinition(int byteOffset, int minValue, int maxValue, int wordByteSize, bool defaultValue, uint mask, bool reverseEndianness = false, bool isReadOnly = false)
            : base(isReadOnly)
        {
            _wrapped = new IntegerParameterDefinition(byteOffset, minValue, maxValue, false, defaultValue ? 1 : 0, wordByteSize, mask, reverseEndianness, isReadOnly);
            DefaultValue = defaultValue;
        }

        public override bool MinValue => _wrapped.MinValue != 0;

        public override bool MaxValue => _wrapped.MaxValue != 0;

        public override bool DefaultValue { get; }

        public override int ByteOffset => _wrapped.ByteOffset;

        public override int ByteSize => _wrapped.ByteSize;

        public override int WordByteSize => _wrapped.WordByteSize;

        public override int ElementCount => 1;

        /// <summary>Lets an out-of-range report from the wrapped definition be traced to this one.</summary>
        public IEnumerable<ParameterDefinition> InternalParameterDefinitions => new ParameterDefinition[] { _wrapped };

        public override IEnumerable<AddressRange> GetAddressRanges() => _wrapped.GetAddressRanges();

        public override bool DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange) => _wrapped.DecodeValue(memory, outOfRange) != 0;

        public override IBufferSegment[] EncodeValue(bool value, OutOfRangeCallback outOfRange) => _wrapped.EncodeValue(value ? 1 : 0, outOfRange);

        public override bool QuantizeValue(bool value, OutOfRangeCallback outOfRangeCallback) => _wrapped.QuantizeValue(value ? 1 : 0, outOfRangeCallback) != 0;

        public override bool Cast(object obj) => Convert.ToBoolean(obj, CultureInfo.InvariantCulture);
    }
}
