using System.Xml.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions.Entity
{
    /// <summary>
    /// The QuantizableParameter class represents a quantized parameter
    /// </summary>
    [XmlType("Parameter")]
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    [YAXSerializeAs("Parameter")]
    public record QuantizableParameterEntity
    {
        /// <summary>
        /// parameter name
        /// </summary>
        [XmlAttribute]
        [JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string Name { get; set; }
    }
}
