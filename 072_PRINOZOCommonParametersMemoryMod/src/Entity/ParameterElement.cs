/*
 * Describes one masked field inside a word: the bit mask and offset that locate it, a scale
 * factor, and its minimum, maximum and default values. Its annotations serve JSON, protobuf and
 * YAXLib XML, and in XML it is named "Element".
 */
using PRINOZO.Common.ComponentFramework.Utils;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    [YAXSerializeAs("Element")]
    public record ParameterElement : IDeepCloneable<ParameterElement>
    {
        [JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        public uint Mask { get; set; }

        [JsonProperty]
        [ProtoMember(2)]
        [YAXAttributeForClass]
        public uint Offset { get; set; }

        [JsonProperty]
        [ProtoMember(3)]
        [YAXAttributeForClass]
        public double ScaleFactor { get; set; }

        [JsonProperty]
        [ProtoMember(4)]
        public double Min { get; set; }

        [JsonProperty]
        [ProtoMember(5)]
        public double Max { get; set; }

        [JsonProperty]
        [ProtoMember(6)]
        public double Default { get; set; }

        /// <summary>
        /// Every property is a uint or a double, so the record's member-wise copy already gives a
        /// fully independent clone without any overrides.
        /// </summary>
        public ParameterElement DeepClone() => this with
        {
            
        };
    }
}
