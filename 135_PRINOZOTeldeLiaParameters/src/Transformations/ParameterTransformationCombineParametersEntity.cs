/*
 * Describes one combine transformation: a replacement parameter name and the list of components it
 * is built from. SortedParameterComponents gives a view of the components ordered by Index, built
 * on first read and kept. Equality and hashing compare the name and the components in their stored
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    [YAXSerializeAs("Parameter")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "Microsoft.Performance",
        "CA1812: Avoid instances of uninstantiated types",
        Justification = "Object can be instantiated dynamically during deserialization.")]
    public sealed record ParameterTransformationCombineParametersEntity
    {
        /// <summary>
        /// The null-forgiving initializer leaves the name null until it is assigned. YAXLib writes
        /// it as an attribute of the "Parameter" element.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        public string ReplacementParameter { get; set; } = null!;

        [Newtonsoft.Json.JsonProperty]
        [ProtoMember(2)]
        public IReadOnlyList<ParameterTransformationParameterComponentsEntity> ParameterComponents { get; set; }

        /// <summary>
        /// OrderBy is stable, so components that share an Index keep their list order. The cached
        /// array is not rebuilt if ParameterComponents is replaced after the first read.
        /// </summary>
        [JsonIgnore]
        [YAXDontSerialize]
        public IReadOnlyList<ParameterTransformationParameterComponentsEntity> SortedParameterComponents
            => _sortedParameterComponents ??= ParameterComponents.OrderBy(x => x.Index).ToArray();

        private ParameterTransformationParameterComponentsEntity[] _sortedParameterComponents;

        /// <summary>
        /// Components are compared in stored order, not sorted order. Lists holding the same
        /// components in a different order are unequal even though their sorted views match.
        /// </summary>
        public bool Equals(ParameterTransformationCombineParametersEntity? other)
        {
            return
                ReferenceEquals(this, other) ||
                (
                    other is not null &&
                    ReplacementParameter == other.ReplacementParameter &&
                    (ParameterComponents is null
                        ? other.ParameterComponents is null
                        : other.ParameterComponents is not null && ParameterComponents.SequenceEqual(other.ParameterComponents))
                );
        }

        /// <summary>
        /// The name is hashed first, then each component in stored order, which matches what Equals
        /// compares.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = default;
            hash.Add(ReplacementParameter);

            if (ParameterComponents is not null)
            {
                foreach (var comp in ParameterComponents)
                {
                    hash.Add(comp);
                }
            }

            return hash.ToHashCode();
        }
    }
}
