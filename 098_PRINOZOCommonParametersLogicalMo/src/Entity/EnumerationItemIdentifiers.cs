/*
 * Pairs an enumeration definition index with an item Id as a record, so two instances with the
 * same values compare equal. Both properties are serialized for JSON, for protobuf as fields 1 and
 * 2, and for YAXLib as XML attributes.
 */
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using YAXLib.Attributes;
using YAXLib.Enums;
using ProtoBuf;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    [ProtoContract]
    [YAXSerializableType]
    [JsonObject(MemberSerialization.OptIn)]
    public record EnumerationItemIdentifiers
    {
        public EnumerationItemIdentifiers() { }

        public EnumerationItemIdentifiers(ushort index, uint id)
        {
            EnumerationDefinitionIndex = index;
            Id = id;
        }

        [JsonProperty, ProtoMember(1), YAXAttributeForClass]
        public ushort EnumerationDefinitionIndex { get; set; }

        [JsonProperty, ProtoMember(2), YAXAttributeForClass]
        public uint Id { get; set; }
    }
}
