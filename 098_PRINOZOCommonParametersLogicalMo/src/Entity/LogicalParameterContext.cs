/*
 * Stores a serializable parameter context: its Id, Index, name, flags and its list of groups. The
 * group list is filled either by a serializer through the private field or by SetContextGroups.
 * Groups turns that list into a dictionary keyed by group Id on first access. That dictionary is
 * built only once, so the list must be in place before Groups is first read.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class LogicalParameterContext : ILogicalParameterContext, ILogicalParameterContextMetadata, ILogicalParameterEntityInstance
    {
        /// <summary>
        /// Gets the logical ID of the context.
        /// </summary>
        [JsonProperty, ProtoMember(1), YAXAttributeForClass]
        public ushort Id { get; set; }

        [YAXDontSerialize]
        private string _name;
        /// <summary>
        /// Gets the context name.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Some names are too long to store as strings for each instance.
        /// This property deduplicates those strings (by storing them internally) so that
        /// the same string can be reused for each instance.
        /// </para>
        /// </remarks>
        [JsonProperty, ProtoMember(2), YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string Name
        {
            get => _name;
            set => _name = value.GetInternedReference();
        }

        [JsonProperty, ProtoMember(3), YAXAttributeForClass]
        public bool AfsFile { get; set; }

        [JsonProperty, ProtoMember(4), YAXAttributeForClass]
        public ushort Index { get; set; }

        [JsonProperty, ProtoMember(5), YAXAttributeForClass]
        public bool IsPersistent { get; set; }

        /// <summary>
        /// Not serialized; it is rebuilt from _groupsList, which is the only group data that is
        /// written out.
        /// </summary>
        [YAXDontSerialize]
        private readonly Lazy<IReadOnlyDictionary<ushort, ILogicalParameterGroup>> _groupsDictionary;

        [JsonProperty("Groups"), ProtoMember(6), YAXSerializeAs("Groups"), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        private List<LogicalParameterGroup> _groupsList;

        public LogicalParameterContext()
        {
            // Lazy defers building until Groups is read; in the default Lazy mode the dictionary
            // is built once, even under concurrent reads.
            _groupsDictionary = new Lazy<IReadOnlyDictionary<ushort, ILogicalParameterGroup>>(CreateDictionaryKeyedByLogicalId);
        }

        [YAXDontSerialize]
        public IReadOnlyDictionary<ushort, ILogicalParameterGroup> Groups => _groupsDictionary.Value;

        /// <summary>
        /// Calling this after Groups has been read replaces the list but not the dictionary already
        /// built.
        /// </summary>
        public void SetContextGroups(List<LogicalParameterGroup> groups)
        {
            _groupsList = groups.ThrowIfNull(nameof(groups));
        }

        public override string ToString()
        {
            return Name;
        }

        private IReadOnlyDictionary<ushort, ILogicalParameterGroup> CreateDictionaryKeyedByLogicalId()
        {
            // Keyed by Id, while ContextProperties looks groups up by Index; two groups with one
            // Id make ToDictionary throw ArgumentException, and a null list throws
            // ArgumentNullException.
            return _groupsList.Select(group => (ILogicalParameterGroup)group).ToDictionary(id => id.Id);
        }
    }
}
