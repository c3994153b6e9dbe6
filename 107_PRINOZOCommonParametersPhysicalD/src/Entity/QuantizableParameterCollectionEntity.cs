/*
 * Serializable record, tagged for XML, protobuf, JSON and YAX serialization, that holds a list of
 * quantizable parameter entities. Its Equals and GetHashCode compare the list by content, in
 * order, instead of the reference comparison a record would otherwise apply to a List field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions.Entity
{
    /// <summary>
    /// A class representing the configuration file for quantizable parameters
    /// </summary>
    [XmlRoot(ElementName = "QuantizableParameters")]
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    [YAXSerializeAs("QuantizableParameters")]
    public record QuantizableParameterCollectionEntity
    {
        /// <summary>
        /// Quantizable parameters
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<QuantizableParameterEntity> Parameters { get; set; }

        /// <summary>
        /// Two instances are equal when both lists are null, or when both hold equal elements in
        /// the same order, so [A, B] and [B, A] differ.
        /// </summary>
        public virtual bool Equals(QuantizableParameterCollectionEntity other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other is null)
            {
                return false;
            }
            if (Parameters == null || other.Parameters == null)
            {
                return Parameters == null && other.Parameters == null;
            }
            return Parameters.SequenceEqual(other.Parameters);
        }

        /// <summary>
        /// Hashes the elements in list order to match Equals; a null list and an empty list both
        /// give the hash of no elements.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            if (Parameters != null)
            {
                foreach (var parameter in Parameters)
                {
                    hashCode.Add(parameter);
                }
            }
            return hashCode.ToHashCode();
        }
    }
}
