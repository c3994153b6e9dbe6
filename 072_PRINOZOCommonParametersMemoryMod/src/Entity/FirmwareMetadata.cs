/*
 * Describes a firmware's memory layout as a serializable record with a configuration version,
 * memory banks, a real-time data block and mirrored buffer ranges, for protobuf, opt-in JSON and
 * YAX XML. A preset provider chosen at construction maps each memory block name to an optional
 * preset index, and PresetIndices gathers the distinct indices on first use. DeepClone, Equals and
 * GetHashCode walk the bank and range lists element by element. The provider and the cached
 * indices take no part in equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public record FirmwareMetadata : IDeepCloneable<FirmwareMetadata>
    {
        /// <summary>
        /// New instances start with this value in Version.
        /// </summary>
        public static readonly string CurrentVersion = "4.2";

        [JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        public string Version { get; } = CurrentVersion;

        [JsonProperty]
        [ProtoMember(2)]
        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; set; }

        [JsonProperty]
        [ProtoMember(3)]
        public List<MemoryBank> MemoryBanks { get; set; }

        [JsonProperty]
        [ProtoMember(4)]
        public RealTimeDataBlock RealTimeDataBlock { get; set; }

        [JsonProperty]
        [ProtoMember(5)]
        public List<MirroredBufferArea> MirroredRanges { get; set; }

        [YAXDontSerialize]
        public IReadOnlyList<int> PresetIndices => _presetIndices ??= CalculatePresetIndices(MemoryBanks, _blockPropertyProvider);
        [YAXDontSerialize]
        private readonly IMemoryBlockPresetProvider _blockPropertyProvider;
        private int[] _presetIndices;

        public FirmwareMetadata() : this(blockPropertyProvider: null)
        {
        }

        public FirmwareMetadata(IMemoryBlockPresetProvider blockPropertyProvider)
        {
            MemoryBanks = new List<MemoryBank>();
            MirroredRanges = new List<MirroredBufferArea>();

            // A null provider, including the one the parameterless constructor passes, falls back
            // to the shared Common provider.
            _blockPropertyProvider = blockPropertyProvider ?? MemoryBlockPresetProvider.Common;
        }

        /// <summary>
        /// The `with` expression also copies the provider and the cached preset indices as they
        /// are, and the new ranges list holds the same element instances as the source.
        /// </summary>
        public FirmwareMetadata DeepClone()
        {
            // MirroredRanges is copied into a new list, so the clone does not share the list
            // instance with the source.
            return this with
            {
                MemoryBanks = MemoryBanks.DeepClone(),
                RealTimeDataBlock = RealTimeDataBlock?.DeepClone(),
                MirroredRanges = MirroredRanges?.ToList()
            };
        }

        /// <summary>
        /// Lists compare in order, element by element, and a null list equals only another null
        /// list.
        /// </summary>
        public virtual bool Equals(FirmwareMetadata other) =>
            ReferenceEquals(this, other) || other is not null &&
                Version == other.Version &&
                FirmwareConfigurationVersion == other.FirmwareConfigurationVersion &&
                (MemoryBanks is null ? other.MemoryBanks is null : other.MemoryBanks is not null && MemoryBanks.SequenceEqual(other.MemoryBanks)) &&
                RealTimeDataBlock == other.RealTimeDataBlock &&
                (MirroredRanges is null ? other.MirroredRanges is null : other.MirroredRanges is not null && MirroredRanges.SequenceEqual(other.MirroredRanges));

        /// <summary>
        /// A null list adds nothing, so it hashes like an empty one; equal records still add
        /// identical entries.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(Version);
            hashCode.Add(FirmwareConfigurationVersion);
            if (MemoryBanks is not null)
            {
                foreach (var _entry in MemoryBanks)
                    hashCode.Add(_entry);
            }

            hashCode.Add(RealTimeDataBlock);
            if (MirroredRanges is not null)
            {
                foreach (var _entry in MirroredRanges)
                    hashCode.Add(_entry);
            }

            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Both banks and each bank's MemoryBlocks are indexed without null checks. Blocks whose
        /// name maps to no int preset are skipped, and the set merges repeats, so blocks that map
        /// to 2, 0 and 2 give two indices.
        /// </summary>
        private static int[] CalculatePresetIndices(IList<MemoryBank> banks, IMemoryBlockPresetProvider propertyProvider)
        {
            var indices = new HashSet<int>();
            for (int i = 0; i < banks.Count; i++)
            {
                MemoryBank bank = banks[i];
                for (int j = 0; j < bank.MemoryBlocks.Count; j++)
                {
                    MemoryBlock block = bank.MemoryBlocks[j];
                    if (propertyProvider.GetPresetFromMemoryBlock(block.Name) is int presetIndex)
                        indices.Add(presetIndex);
                }
            }
            return indices.ToArray();
        }
    }
}
