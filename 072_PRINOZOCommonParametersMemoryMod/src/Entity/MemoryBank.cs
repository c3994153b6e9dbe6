/*
 * Describes one memory bank: its start address, name, size in bytes, word size, volatility flag
 * and the memory blocks it contains. It serializes through protobuf, opt-in JSON and YAX XML.
 * Equality, hashing and DeepClone all include the block list element by element, so two banks are
 * equal only when their blocks match in the same order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Utils;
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
    public record MemoryBank : IDeepCloneable<MemoryBank>
    {
        [JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        public UInt32 Address { get; set; }

        [JsonProperty]
        [ProtoMember(2)]
        [YAXAttributeForClass]
        public String Name { get; set; }

        [JsonProperty]
        [ProtoMember(3)]
        [YAXAttributeForClass]
        public UInt32 SizeInBytes { get; set; }

        [JsonProperty]
        [ProtoMember(4)]
        [YAXAttributeForClass]
        public Byte WordSize { get; set; }

        [JsonProperty]
        [ProtoMember(5)]
        public List<MemoryBlock> MemoryBlocks { get; set; }

        [JsonProperty]
        [ProtoMember(6)]
        [YAXAttributeForClass]
        public Boolean IsVolatile { get; set; }

        /// <summary>
        /// The defaults leave a new bank usable before any property is set: an empty name, a word
        /// size of 1 and an empty block list.
        /// </summary>
        public MemoryBank()
        {
            Name = String.Empty;
            WordSize = 1;
            MemoryBlocks = new List<MemoryBlock>();
        }

        public override String ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Only MemoryBlocks is deep-copied; every other property is a value type or string that
        /// the `with` expression copies directly.
        /// </summary>
        public MemoryBank DeepClone()
        {
            return this with
            {
                MemoryBlocks = MemoryBlocks.DeepClone()
            };
        }

        /// <summary>
        /// A null block list equals only another null list; a non-null list must match the other
        /// bank's blocks in order.
        /// </summary>
        public virtual bool Equals(MemoryBank other) =>
            ReferenceEquals(this, other) || other is not null &&
                Address == other.Address &&
                Name == other.Name &&
                SizeInBytes == other.SizeInBytes &&
                WordSize == other.WordSize &&
                (MemoryBlocks is null ? other.MemoryBlocks is null : other.MemoryBlocks is not null && MemoryBlocks.SequenceEqual(other.MemoryBlocks)) &&
                IsVolatile == other.IsVolatile;

        /// <summary>
        /// A null block list adds nothing and hashes like an empty one; this stays consistent with
        /// Equals, because equal banks always add the same entries.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(Address);
            hashCode.Add(Name);
            hashCode.Add(SizeInBytes);
            hashCode.Add(WordSize);
            if (MemoryBlocks is not null)
            {
                foreach (var _entry in MemoryBlocks)
                    hashCode.Add(_entry);
            }

            hashCode.Add(IsVolatile);
            return hashCode.ToHashCode();
        }
    }
}
