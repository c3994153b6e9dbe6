/*
 * Holds a bit range as a start bit and a bit count that JSON, protobuf and XML serializers can
 * persist, and converts it to an AddressRange measured in bits.
 */
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public record SerializableAddressRange
    {
        public SerializableAddressRange(int bitIndex, int bitCount)
        {
            BitIndex = bitIndex;
            BitCount = bitCount;
        }

        public SerializableAddressRange()
        {
        }

        /// <summary>
        /// Protobuf field numbers 1 and 2 identify these values in stored data, so they must not be
        /// renumbered.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        public int BitIndex { get; set; }

        [JsonProperty]
        [ProtoMember(2)]
        [YAXAttributeForClass]
        public int BitCount { get; set; }

        public AddressRange ToAddressRange() => new(BitIndex, BitCount, AddressUnit.Bit);
    }
}
