/*
 * Holds the interface version and the contexts of the firmware metadata. Each is stored in a
 * settable concrete property for the serializers and exposed again through a read-only interface
 * property for consumers.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;
using PRINOZO.Common.Serialization;
using YAXLib.Attributes;
using YAXLib.Enums;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    [JsonObject(MemberSerialization.OptIn)]
    [SerializableEntityVersion(3)]
    public class LogicalFirmwareMetadata : ILogicalFirmwareMetadata
    {

        /// <summary>
        /// Gets the logical parameter interface version portion of the firmware metadata.
        /// </summary>
        [JsonProperty("LogicalParameterInterfaceVersion"), ProtoMember(3)]
        [YAXSerializeAs("LogicalParameterInterfaceVersion")]
        public LogicalParameterInterfaceVersion MutableLogicalParameterInterfaceVersion { get; set; }

        [YAXDontSerialize]
        public ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion
        {
            // Returns the same object as the mutable property, not a copy; YAXLib skips this view
            // and writes the mutable one under this name.
            get => MutableLogicalParameterInterfaceVersion;
        }

        [JsonProperty("Contexts"), ProtoMember(4)]
        [YAXSerializeAs("Contexts")]
        public List<LogicalParameterContext> MutableContexts { get; set; }

        [YAXDontSerialize]
        public IReadOnlyList<ILogicalParameterContext> Contexts => MutableContexts;
    }
}
