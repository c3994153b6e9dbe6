using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// One stored instrument value: the parameter, its value as text, and the key of the type that
    /// reads the text back.
    /// </summary>
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class ParameterValueEntity
    {
        [ProtoMember(1), JsonProperty]
        public ParameterIdentifier Parameter { get; set; }

        [ProtoMember(2), JsonProperty]
        public string Value { get; set; }

        [ProtoMember(3), JsonProperty]
        public string Type { get; set; }
    }
}
