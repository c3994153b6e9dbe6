/*
 * Pairs a memory bank name with an address range and marks them for JSON, protobuf and YAXLib
 * serialization. The range itself is not serialized; a start-bit and bit-count form of it is, and
 * instances built by the parameterless constructor rebuild the range from that form on first read.
 * Equality and hashing combine the bank name and the range.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(
        Options = YAXSerializationOptions.SerializeAsAttributes,
        FieldsToSerialize = YAXSerializationFields.PropertiesOnly)]
    public class MemoryAddressRange : IEquatable<MemoryAddressRange>
    {
        [YAXDontSerialize]
        private AddressRange _range;

        [ProtoMember(1)]
        [JsonProperty("Range")]
        [YAXSerializeAs("AddressRange")]
        private readonly SerializableAddressRange _serializableRange;

        [JsonProperty]
        [ProtoMember(2)]
        [YAXAttributeForClass]
        public readonly string MemoryBank;

        public MemoryAddressRange(string memoryBankName, AddressRange range)
        {
            _range = range;
            MemoryBank = memoryBankName;
            // Keeps the start bit and bit count in the serializable form, so a null range throws
            // here rather than later.
            _serializableRange = new SerializableAddressRange(_range.BitIndex, _range.BitCount);
        }

        /// <summary>
        /// A parameterless constructor, useful for our .NET serializers.
        /// </summary>
        public MemoryAddressRange()
        {
        }

        [YAXDontSerialize]
        public AddressRange Range
        {
            get
            {
                // Set only by the other constructor, so after deserialization the range is rebuilt
                // once from the serialized form and then cached.
                if (_range == null)
                {
                    _range = _serializableRange.ToAddressRange();
                }
                return _range;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{{0}: {1}}}", MemoryBank, Range);
        }

        public bool Equals(MemoryAddressRange other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Bank names compare ordinally and case-sensitively, and ranges compare with the ==
            // operator as AddressRange defines it.
            return
                string.Equals(MemoryBank, other.MemoryBank) &&
                Range == other.Range;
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

            return Equals(obj as MemoryAddressRange);
        }
 
        public override int GetHashCode()
        {
            unchecked
            {
                // A null bank name or range counts as zero, and the bank hash is scaled by 397
                // before the XOR so the two parts do not simply cancel when they hash alike.
                return ((MemoryBank?.GetHashCode() ?? 0) * 397) ^ (Range?.GetHashCode() ?? 0);
            }
        }
    }
}
