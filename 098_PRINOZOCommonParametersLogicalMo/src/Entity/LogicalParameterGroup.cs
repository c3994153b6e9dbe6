/*
 * Stores a serializable parameter group: its ids, name, cacheability, major and minor numbers,
 * direction and parameters. The direction is kept as a plain string and wrapped in a new
 * LogicalParameterGroupDirection on every read. The parameter list becomes a dictionary keyed by
 * parameter Id on first access to Parameters. SetGroupParametersAndDirection fills both and links
 * each parameter back to this group.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;
using Newtonsoft.Json;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences, FieldsToSerialize = YAXSerializationFields.AllFields)]
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicalParameterGroup : ILogicalParameterGroup, ILogicalParameterEntityInstance
    {
        /// <summary>
        /// Gets the logical ID descriptor.
        /// </summary>
        [JsonProperty, ProtoMember(1), YAXAttributeForClass]
        public ushort Id { get; set; }

        /// <summary>
        /// Gets the physical ID descriptor.
        /// </summary>
        [JsonProperty, ProtoMember(2), YAXAttributeForClass]
        public ushort Index { get; set; }

        [YAXDontSerialize]
        private string _name;
        /// <summary>
        /// Gets the display name of the group.
        /// </summary>
        [JsonProperty, ProtoMember(3), YAXAttributeForClass]
        public string Name
        {
            get => _name;
            set => _name = value.GetInternedReference();
        }

        [JsonProperty, ProtoMember(4)]
        public bool Cacheable { get; set; }

        [JsonProperty, ProtoMember(5), YAXAttributeForClass]
        public int Major { get; set; }

        [JsonProperty, ProtoMember(6), YAXAttributeForClass]
        public int Minor { get; set; }

        [JsonProperty("Direction"), ProtoMember(7), YAXSerializeAs("Direction")]
        private string _directionString;

        [YAXDontSerialize]
        [ProtoIgnore]
        public LogicalParameterGroupDirection Direction => new(_directionString);

        [ProtoIgnore]
        [YAXDontSerialize]
        private readonly Lazy<IReadOnlyDictionary<ushort, ILogicalParameter>> _parameterDictionary;

        [JsonProperty("Parameters"), ProtoMember(8), YAXSerializeAs("Parameters")]
        private List<LogicalParameter> _parameterList;

        public LogicalParameterGroup()
        {
            _parameterDictionary = new Lazy<IReadOnlyDictionary<ushort, ILogicalParameter>>(CreateDictionaryKeyedByLogicalId);
        }

        private IReadOnlyDictionary<ushort, ILogicalParameter> CreateDictionaryKeyedByLogicalId()
        {
            // Keyed by Id, while ContextProperties finds parameters by Index; duplicate Ids make
            // ToDictionary throw, and once built the dictionary ignores later changes to the list.
            return _parameterList.Select(param => (ILogicalParameter)param).ToDictionary(id => id.Id);
        }

        [ProtoIgnore]
        [YAXDontSerialize]
        public IReadOnlyDictionary<ushort, ILogicalParameter> Parameters => _parameterDictionary.Value;

        public void SetGroupParametersAndDirection(List<LogicalParameter> parameters, LogicalParameterGroupDirection direction)
        {
            _parameterList = parameters.ThrowIfNull(nameof(parameters));
            // The direction is kept through its explicit conversion to string, so only its text is
            // stored and serialized.
            _directionString = (string)direction.ThrowIfNull(nameof(direction));

            // Every parameter in the list gets this group as its ParameterGroup; this class sets
            // that link nowhere else.
            foreach (var parameter in _parameterList)
            {
                parameter.SetParameterGroup(this);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
