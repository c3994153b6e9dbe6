/*
 * Describes one entry of the parameter map: a latest and a legacy parameter name, an identity type
 * and a parameter type, plus an optional preset, collection element count and one-indexed flag.
 * The optional values are stored as strings so each serializer writes them as plain attributes,
 * and computed properties, excluded from serialization, parse those strings with the invariant
 * culture on every read. FullyQualifiedLatestParameterName joins the preset and the latest name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
    [SuppressMessage(
        "Microsoft.Performance",
        "CA1812: Avoid instances of uninstantiated types",
        Justification = "Object can be instantiated dynamically during deserialization.")]
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    [ProtoContract]
    [ExcludeFromCodeCoverage]
    [YAXSerializableType]
    public sealed record MdaParameterEntity
    {
        [Newtonsoft.Json.JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        [XmlAttribute]
        public string? Latest { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [ProtoMember(2)]
        [YAXAttributeForClass]
        [XmlAttribute]
        public string? Legacy { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [ProtoMember(3)]
        [YAXAttributeForClass]
        [XmlAttribute]
        public MdaIdentityType MdaType { get; set; }

        /// <summary>
        /// Serialized under the name "Preset", which the parsed Preset property gives up by being
        /// ignored by every serializer.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Preset")]
        [JsonPropertyName("Preset")]
        [ProtoMember(4)]
        [YAXAttributeForClass]
        [XmlAttribute("Preset")]
        [YAXSerializeAs("Preset")]
        public string? PresetAsString { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [ProtoMember(5)]
        [YAXAttributeForClass]
        [XmlAttribute]
        public MdaParameterType ParameterType { get; set; }

        /// <summary>
        /// The serialized name "SplitCollectionElementCount" differs from the property name;
        /// renaming either side breaks files already written.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("SplitCollectionElementCount")]
        [JsonPropertyName("SplitCollectionElementCount")]
        [ProtoMember(6)]
        [YAXAttributeForClass]
        [XmlAttribute("SplitCollectionElementCount")]
        [YAXSerializeAs("SplitCollectionElementCount")]
        public string? CollectionElementCountAsString { get; set; }

        [Newtonsoft.Json.JsonProperty("IsCollectionElementNameOneIndexed")]
        [JsonPropertyName("IsCollectionElementNameOneIndexed")]
        [ProtoMember(7)]
        [YAXAttributeForClass]
        [XmlAttribute("IsCollectionElementNameOneIndexed")]
        [YAXSerializeAs("IsCollectionElementNameOneIndexed")]
        public string? IsCollectionElementNameOneIndexedAsString { get; set; }

        /// <summary>
        /// Null or whitespace text gives null, and "3" gives 3; text that is not an integer makes
        /// int.Parse throw a FormatException on each read.
        /// </summary>
        [YAXDontSerialize]
        [JsonIgnore]
        [XmlIgnore]
        public int? Preset =>
            string.IsNullOrWhiteSpace(PresetAsString)
            ? (int?)null
            : int.Parse(PresetAsString!, CultureInfo.InvariantCulture);

        /// <summary>
        /// Missing or blank text counts as a single element, so "4" gives 4 and null gives 1.
        /// </summary>
        [YAXDontSerialize]
        [JsonIgnore]
        [XmlIgnore]
        public int CollectionElementCount =>
            string.IsNullOrWhiteSpace(CollectionElementCountAsString)
                ? 1
                : int.Parse(CollectionElementCountAsString!, CultureInfo.InvariantCulture);

        /// <summary>
        /// Missing or blank text gives false; otherwise bool.Parse accepts "true" or "false" in any
        /// letter case and throws on anything else, such as "1".
        /// </summary>
        [YAXDontSerialize]
        [JsonIgnore]
        [XmlIgnore]
        public bool IsCollectionElementNameOneIndexed =>
            !string.IsNullOrWhiteSpace(IsCollectionElementNameOneIndexedAsString) &&
            bool.Parse(IsCollectionElementNameOneIndexedAsString!);

        /// <summary>
        /// Only a null PresetAsString counts as no preset here, whereas Preset also treats blank
        /// text as none. With preset "2" and latest "Gain" the result is "~2 Gain".
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [YAXDontSerialize]
        public string? FullyQualifiedLatestParameterName =>
            PresetAsString is null
            ? Latest // when there is no preset, latest is a regular non-transformed parameter
            : FormattableString.Invariant($"~{PresetAsString} {Latest}");
    }
}
