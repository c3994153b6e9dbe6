/*
 * Holds a parameter transformation rule set as six optional lists of rule entries, plus small
 * records for single entries, all serializable to JSON, protobuf and XML with the same members.
 * The static helper turns split rules into a name-keyed lookup of (element, name) pairs. The
 * custom Equals and GetHashCode compare the lists by their contents in order instead of by list
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoBuf.ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    public sealed record ParameterTransformationEntity
    {
        /// <summary>
        /// Missing list elements are ignored when XML is read, so each list stays null unless
        /// present. The protobuf member numbers 1 to 6 are the wire identity of these lists, and
        /// renumbering them breaks reading data that is already stored.
        /// </summary>
        [JsonProperty, ProtoBuf.ProtoMember(1), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<ParameterTransformationWhenFilterEntity>? Filtering { get; set; }
        [JsonProperty, ProtoBuf.ProtoMember(2), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<ParameterTransformationParameterEntity>? ParameterMap { get; set; }
        [JsonProperty, ProtoBuf.ProtoMember(3), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<ParameterTransformationPerMemoryParamEntity>? PerMemoryParams { get; set; }

        [JsonProperty, ProtoBuf.ProtoMember(4), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<ParameterTransformationMultiElementParameterEntity>? MultiElementParameters { get; set; }

        [JsonProperty, ProtoBuf.ProtoMember(5), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<ParameterTransformationSplitParameterEntity>? SplitParameters { get; set; }
        [JsonProperty, ProtoBuf.ProtoMember(6), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<ParameterTransformationCombineParametersEntity>? CombineParameters { get; set; }


        /// <summary>
        /// Helper to format a split parameter rule set into a list of element renames per parameter name.
        /// </summary>
        public static IDictionary<string, List<KeyValuePair<int, string>>> FormatSplitParameterRules(List<ParameterTransformationSplitParameterEntity> rules)
        {
            // Dictionary.Add throws on a duplicate or null parameter Name, so each rule in the
            // list needs a distinct, non-null name. A null rules list or a null ElementRenames
            // list also throws.
            Dictionary<string, List<KeyValuePair<int, string>>> formattedParameters = new Dictionary<string, List<KeyValuePair<int, string>>>(rules.Count);

            foreach (ParameterTransformationSplitParameterEntity parameter in rules)
            {
                List<KeyValuePair<int, string>> splitFormat = new List<KeyValuePair<int, string>>(parameter.ElementRenames.Count);
                // The list is registered before it is filled. Later adds still show up in the
                // dictionary because it holds the same list object.
                formattedParameters.Add(parameter.Name, splitFormat);

                foreach (ParameterTransformationSplitParameterElementRenameEntity elementRename in parameter.ElementRenames)
                {
                    // Element order is kept as given. For example, rule "A" with renames (0,"X")
                    // then (1,"Y") yields {"A": [(0,"X"), (1,"Y")]}.
                    splitFormat.Add(new KeyValuePair<int, string>(elementRename.Element, elementRename.Name));
                }
            }

            return formattedParameters;
        }

        /// <summary>
        /// Replaces the record's generated member-wise equality, which would compare the lists by
        /// reference. Two entities are equal only when each of the six lists matches item by item
        /// in the same order.
        /// </summary>
        public bool Equals(ParameterTransformationEntity? other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other is null)
            {
                return false;
            }

            return ListsEqual(Filtering, other.Filtering)
                && ListsEqual(ParameterMap, other.ParameterMap)
                && ListsEqual(PerMemoryParams, other.PerMemoryParams)
                && ListsEqual(MultiElementParameters, other.MultiElementParameters)
                && ListsEqual(SplitParameters, other.SplitParameters)
                && ListsEqual(CombineParameters, other.CombineParameters);

            static bool ListsEqual<T>(List<T>? left, List<T>? right)
            {
                // A null list equals only another null list. A null list and an empty list are not
                // equal.
                if (left == null)
                {
                    return right == null;
                }

                // SequenceEqual compares items with their default equality, so the result depends
                // on how each item type defines Equals.
                return right != null && left.SequenceEqual(right);
            }
        }

        public override int GetHashCode()
        {
            // Item hashes are mixed in list order, so that equal entities (same items, same order)
            // give the same hash.
            HashCode hash = default;
            AddItems(ref hash, Filtering);
            AddItems(ref hash, ParameterMap);
            AddItems(ref hash, PerMemoryParams);
            AddItems(ref hash, MultiElementParameters);
            AddItems(ref hash, SplitParameters);
            AddItems(ref hash, CombineParameters);
            return hash.ToHashCode();

            static void AddItems<T>(ref HashCode target, List<T>? items)
            {
                // A null list adds nothing, so it hashes the same as an empty one. This is
                // allowed, because unequal values may share a hash.
                if (items == null)
                {
                    return;
                }

                foreach (T item in items)
                {
                    target.Add(item);
                }
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    [ProtoBuf.ProtoContract]
    [YAXSerializeAs("FirmwareSpecificName")]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    public sealed record ParameterTransformationFirmwareSpecificNameEntity
    {
        /// <summary>
        /// Written as an XML attribute of the element rather than as a child element.
        /// </summary>
        [JsonProperty, ProtoBuf.ProtoMember(1), YAXAttributeForClass]
        public string? Value { get; set; }
    }
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoBuf.ProtoContract]
    [YAXSerializeAs("Or")]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    public sealed record ParameterTransformationOptionEntity
    {
        [JsonProperty, ProtoBuf.ProtoMember(1), YAXAttributeForClass]
        public string? Name { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    [ProtoBuf.ProtoContract]
    [YAXSerializeAs("Parameter")]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    public sealed record ParameterTransformationMultiElementParameterEntity
    {
        [JsonProperty, ProtoBuf.ProtoMember(1), YAXAttributeForClass]
        public string? Name { get; set; }

        /// <summary>
        /// Optional on XML read. When it is absent the value stays null, and the
        /// DontSerializeNullObjects option leaves it out of XML output again.
        /// </summary>
        [JsonProperty, ProtoBuf.ProtoMember(2), YAXAttributeForClass, YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string? VersionConstraintIs { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    [ProtoBuf.ProtoContract]
    [YAXSerializeAs("Component")]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    public sealed record ParameterTransformationParameterComponentsEntity
    {
        [JsonProperty, ProtoBuf.ProtoMember(1), YAXAttributeForClass]
        public int Index { get; set; }

        [JsonProperty, ProtoBuf.ProtoMember(2), YAXAttributeForClass]
        public string? Name { get; set; }

        /// <summary>
        /// Stored as a byte, so the size is limited to 0 to 255 bits.
        /// </summary>
        [JsonProperty, ProtoBuf.ProtoMember(3), YAXAttributeForClass]
        public byte SizeInBits { get; set; }
    }
}
