/*
 * Snapshot of the preset linking state (the one-way flag and a preset-index-to-linked map) that
 * carries attributes for JSON, protobuf and YAX serializers. Equality compares the flag and the
 * dictionary contents rather than the dictionary reference. The hash walks the entries in key
 * order so it stays consistent with that equality.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.VirtualFitting.Features.PresetLinking.Implementation
{
    /// <summary>
    /// Serializable definition of <see cref="PresetLinkingFeature"/>, version 1.
    /// </summary>
    [SerializableEntityVersion(1)]
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    public sealed record PresetLinkingFeatureEntityV1
    {
        /// <summary>
        /// Gets if one way preset linking is active.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        public bool IsOneWayPresetLinkingActive { get; init; }

        /// <summary>
        /// Gets the presets, with a key for preset index and the value if the preset is linked or not.
        /// </summary>
        [JsonProperty]
        [ProtoMember(2)]
        [YAXDictionary(EachPairName = "IsPresetLinked", KeyName = "PresetIndex", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Content)]
        public Dictionary<int, bool> LinkedPresets { get; init; }

        /// <inheritdoc />
        public bool Equals(PresetLinkingFeatureEntityV1 other)
        {
            // Same instance short-circuits before any dictionary comparison.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Dictionary contents are compared through DictionaryEquals, not by reference, so two
            // deserialized copies with the same pairs are equal.
            return this.IsOneWayPresetLinkingActive == other.IsOneWayPresetLinkingActive &&
                    this.LinkedPresets.DictionaryEquals(other.LinkedPresets);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            HashCode hashCode = new HashCode();
            hashCode.Add(this.IsOneWayPresetLinkingActive);

            // A null map contributes nothing, so the hash then depends only on the one-way flag.
            if (this.LinkedPresets != null)
            {
                // Ordering by key makes the hash independent of insertion order. {2:true, 0:false}
                // and {0:false, 2:true} both add 0, false, 2, true.
                foreach (var linkedPreset in this.LinkedPresets.OrderBy(k => k.Key))
                {
                    hashCode.Add(linkedPreset.Key);
                    hashCode.Add(linkedPreset.Value);
                }
            }

            return hashCode.ToHashCode();
        }
    }
}
