/*
 * Root of the parameter map, written as a "Parameters" element whose entries appear directly as
 * repeated "Parameter" children, or as protobuf field 1. Equality and hashing are replaced so that
 * two maps compare by the contents of their arrays rather than by array reference.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using PRINOZO.Common.Serialization;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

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
    [YAXSerializeAs("Parameters")]
    [YAXNamespace("")]
    [XmlRoot(ElementName = "Parameters", Namespace = "", IsNullable = false)]
    public sealed record MdaParameterMapEntity : IEquatable<MdaParameterMapEntity>
    {
        /// <summary>
        /// Maps are equal when both arrays are null, or both are present with equal entries in the
        /// same order. A null array never equals an empty one.
        /// </summary>
        public bool Equals(MdaParameterMapEntity? other)
        {
            return
                ReferenceEquals(this, other) ||
                (
                    other is not null &&
                    (Parameters is null
                        ? other.Parameters is null
                        : other.Parameters is not null && Parameters.SequenceEqual(other.Parameters))
                );
        }

        public override int GetHashCode()
        {
            // Entries are added in array order, so maps that are equal under Equals always hash
            // alike. Null and empty arrays share a hash even though they are unequal, which
            // hashing permits.
            HashCode hash = default;

            if (Parameters is not null)
            {
                foreach (var param in Parameters)
                {
                    hash.Add(param);
                }
            }

            return hash.ToHashCode();
        }

        /// <summary>
        /// Without a containing element, each entry is serialized as a direct "Parameter" child of
        /// the root.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [ProtoMember(1)]
        [YAXCollection(YAXCollectionSerializationTypes.RecursiveWithNoContainingElement, EachElementName = "Parameter")]
        [XmlElement("Parameter")]
        public MdaParameterEntity[]? Parameters { get; set; }
    }
}
