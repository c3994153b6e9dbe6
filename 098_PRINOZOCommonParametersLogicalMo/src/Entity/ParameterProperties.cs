/*
 * Holds one parameter's numeric range, its bit layout and its optional enumeration items, and
 * carries these fields through three serializers. JSON writes only the properties marked for it,
 * protobuf matches fields by number, and YAXLib writes XML. The two getter methods give callers
 * the enumeration in ready forms, so they need not read Values directly.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    /// <summary>
    /// ProtoMember numbers 1 to 8 identify fields in the binary form, so changing a number stops
    /// stored data from mapping to the same property.
    /// </summary>
    [ProtoContract]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields)]
    [JsonObject(MemberSerialization.OptIn)]
    public class ParameterProperties : IParameterProperties
    {
        /// <summary>
        /// Min, Max and SizeInBits are written as XML attributes of the class element. The
        /// properties marked Ignore may be missing when XML is read, without raising an error.
        /// </summary>
        [JsonProperty, ProtoMember(1), YAXAttributeForClass]
        public double Min { get; set; }

        [JsonProperty, ProtoMember(2), YAXAttributeForClass]
        public double Max { get; set; }

        [JsonProperty, ProtoMember(3), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public byte? SignBitCount { get; set; }

        [JsonProperty, ProtoMember(4), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public byte? IntegerBitCount { get; set; }

        [JsonProperty, ProtoMember(5), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public byte? FractionalBitCount { get; set; }

        [JsonProperty, ProtoMember(6), YAXAttributeForClass]
        public int SizeInBits { get; set; }

        [JsonProperty, ProtoMember(7), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public int EnumerationId { get; set; }

        /// <summary>Enumerator names with their identifiers; null for a parameter that is no enumeration.</summary>
        [JsonProperty, ProtoMember(8), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public Dictionary<string, EnumerationItemIdentifiers> Values { get; set; }

        /// <summary>
        /// An enumerator is encoded by its index in the enumeration definition, the number that
        /// Min and Max bound.
        /// </summary>
        public IReadOnlyDictionary<string, int> GetEnumerationValues() =>
            Values?.ToDictionary(item => item.Key, item => (int)item.Value.EnumerationDefinitionIndex);

        /// <summary>
        /// GetEnumerationValues gives null when Values is null; this method gives a new empty
        /// dictionary instead. Otherwise it returns Values itself, not a copy.
        /// </summary>
        public IReadOnlyDictionary<string, EnumerationItemIdentifiers> GetEnumerationItemIdentifiers() =>
            (IReadOnlyDictionary<string, EnumerationItemIdentifiers>)Values ?? new Dictionary<string, EnumerationItemIdentifiers>();
    }
}
