using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System;
using YAXLib.Attributes;
using YAXLib.Enums;
using ProtoBuf;
using Newtonsoft.Json;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences, FieldsToSerialize = YAXSerializationFields.AllFields)]
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicalParameter : ILogicalParameter, ILogicalParameterEntityInstance
    {
        /// <summary>
        /// Gets the logical ID portion of the parameter name.
        /// </summary>
        [JsonProperty, ProtoMember(1), YAXAttributeForClass]
        public ushort Id { get; set; }

        /// <summary>
        /// Gets the physical ID portion of the parameter name.
        /// </summary>
        [JsonProperty, ProtoMember(2), YAXAttributeForClass]
        public ushort Index { get; set; }

        /// <summary>
        /// Excluded from XML because the value is serialized through the Name property instead.
        /// </summary>
        [YAXDontSerialize]
        private string _name;
        /// <summary>
        /// Gets the parameter name.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Some parameter names are too long to store as strings for each instance.
        /// This property deduplicates those strings (by storing them internally) so that
        /// the same string can be reused for each instance.
        /// </para>
        /// </remarks>
        [JsonProperty, ProtoMember(3), YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string Name
        {
            get => _name;
            // Interning lets the many parameters with the same name share one string instance.
            set => _name = value.GetInternedReference();
        }

        [JsonProperty, ProtoMember(4), YAXAttributeForClass]
        public ParameterType DecodedType { get; set; }

        /// <summary>
        /// The field is serialized directly because the public Properties property is
        /// interface-typed and read-only. It stays null until it is loaded or set.
        /// </summary>
        [JsonProperty("Properties"), ProtoMember(5), YAXSerializeAs("Properties"), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        private ParameterProperties _properties;

        [YAXDontSerialize]
        public IParameterProperties Properties => _properties;

        /// <summary>
        /// IsReadOnly and ElementCount have no YAX attribute, so in XML they are written as
        /// elements, not attributes.
        /// </summary>
        [JsonProperty, ProtoMember(6)]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// The number of element in this parameter.
        /// </summary>
        [JsonProperty, ProtoMember(7)]
        public int ElementCount { get; set; }

        /// <summary>
        /// Back-reference to the owning group. It is not serialized, to avoid a cycle, so it stays
        /// null until the group's SetGroupParametersAndDirection runs.
        /// </summary>
        [YAXDontSerialize]
        public ILogicalParameterGroup ParameterGroup { get; private set; }

        public void SetParameterProperties(ParameterProperties properties)
        {
            _properties = properties.ThrowIfNull(nameof(properties));
        }

        public void SetParameterGroup(ILogicalParameterGroup parameterGroup)
        {
            ParameterGroup = parameterGroup.ThrowIfNull(nameof(parameterGroup));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
