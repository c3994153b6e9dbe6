/*
 * Describes one named block of device memory and its layout: where it starts, how many words it
 * holds, the width of each word and its byte order. It also holds the plain and bit-indexed
 * parameters stored in the block and optional links to a mirror block and a dual-image partner
 * block. The same properties are annotated for JSON, protobuf and YAXLib XML, so one object
 * round-trips through all three formats. ParameterKeys turns the block's contents into lookup keys
 * for a bank. GetContinuationOfParameter checks that a split bit-indexed parameter and its
 * continuation point to each other correctly.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using Newtonsoft.Json;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    /// <summary>
    /// With OptIn, JSON serializes only the [JsonProperty] members, so computed members such as
    /// BytesPerWord and IsMirrored stay out of JSON. The ProtoMember numbers are wire tags, so
    /// changing them breaks data that is already stored.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    public record MemoryBlock : IDeepCloneable<MemoryBlock>
    {
        [JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        public uint Offset { get; set; }

        [JsonProperty]
        [ProtoMember(2)]
        [YAXAttributeForClass]
        public string Name { get; set; } = "";

        [JsonProperty]
        [ProtoMember(3)]
        [YAXAttributeForClass]
        public uint SizeInWords { get; set; }

        [JsonProperty]
        [ProtoMember(4)]
        [YAXAttributeForClass]
        public uint BitsPerWord { get; set; }

        [JsonProperty]
        [ProtoMember(5)]
        [YAXAttributeForClass]
        public bool IsBigEndian { get; set; }

        /// <summary>
        /// Both parameter lists start empty, and a missing XML element is ignored rather than
        /// raising an error, so a block without parameters deserializes with empty lists.
        /// </summary>
        [JsonProperty]
        [ProtoMember(6)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<FirmwareParameter> Parameters { get; set; } = new();

        [JsonProperty]
        [ProtoMember(7)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<BitIndexedParameter> BitIndexedParameters { get; set; } = new();

        [JsonProperty]
        [ProtoMember(8)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string? MirroredBlock { get; set; }

        [JsonProperty]
        [ProtoMember(9)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string? DualImagePartnerBlock { get; set; }

        [JsonProperty]
        [ProtoMember(10)]
        [YAXAttributeForClass]
        public bool ModifiedByPresetChange { get; set; }

        public override string ToString() => Name;

        [YAXDontSerialize]
        public uint BytesPerWord
        {
            // Word widths that are not whole bytes are rejected on read. For example, 16 bits
            // gives 2 bytes and 12 bits throws. A width of 0 passes the check and gives 0.
            get
            {
                if (BitsPerWord % 8 != 0)
                    throw new InvalidOperationException("BitPerWord must be multiple of 8.");

                return BitsPerWord / 8;
            }
        }

        [YAXDontSerialize]
        public bool IsMirrored => MirroredBlock != null;

        [YAXDontSerialize]
        public bool HasParameters => Parameters.Any() || BitIndexedParameters.Any();

        /// <summary>
        /// A block with no parameters of either kind yields one key with an empty name, which
        /// ParameterKey.IsMemoryBlock treats as a reference to the whole block. Otherwise it yields
        /// one key per plain parameter, followed by the keys of the bit-indexed parameters.
        /// </summary>
        internal IEnumerable<ParameterKey> ParameterKeys(string bankName)
        {
            if (!Parameters.Any() && !BitIndexedParameters.Any())
                return new[] { new ParameterKey(bankName, Name, string.Empty) };

            IEnumerable<ParameterKey> singleWordParameter = Parameters.Select(p => new ParameterKey(bankName, Name, p.Name));
            // Parameters that name a SplitSourcePrimaryParameter are continuations of another
            // parameter, so they are skipped here. Only the primary part of a split parameter adds
            // keys.
            IEnumerable<ParameterKey> fromBitIndexedParameters = BitIndexedParameters.Where(p => p.SplitSourcePrimaryParameter == null).SelectMany(p => p.GetParameterKeys(bankName, Name));
            return singleWordParameter.Concat(fromBitIndexedParameters);
        }

        public bool GetReverseEndianness() => GetReverseEndianness(BitConverter.IsLittleEndian);

        /// <summary>
        /// The result is true when the block's byte order differs from the host's. On a
        /// little-endian host, !true is false and false ^ IsBigEndian is IsBigEndian, so only
        /// big-endian blocks need reversing. On a big-endian host the result is !IsBigEndian.
        /// </summary>
        internal bool GetReverseEndianness(bool isSystemLittleEndian) => !isSystemLittleEndian ^ IsBigEndian;

        /// <summary>
        /// The with-expression copies every member. Both lists are then replaced with their
        /// DeepClone results, so the clone does not share the original list instances.
        /// </summary>
        public MemoryBlock DeepClone() => this with
        {
            Parameters = Parameters.DeepClone(),
            BitIndexedParameters = BitIndexedParameters.DeepClone()
        };

        /// <summary>
        /// This replaces the record's generated equality. The lists are compared element by element
        /// in order, so the same parameters in a different order are not equal. A null list, which
        /// the setter allows, equals only another null list.
        /// </summary>
        public virtual bool Equals(MemoryBlock? other)
        {
            if (ReferenceEquals(this, other))
                return true;

            return other is not null
                   && Offset == other.Offset
                   && Name == other.Name
                   && SizeInWords == other.SizeInWords
                   && BitsPerWord == other.BitsPerWord
                   && IsBigEndian == other.IsBigEndian
                   && (Parameters == null
                       ? other.Parameters == null
                       : other.Parameters != null && Parameters.SequenceEqual(other.Parameters))
                   && (BitIndexedParameters == null
                       ? other.BitIndexedParameters == null
                       : other.BitIndexedParameters != null && BitIndexedParameters.SequenceEqual(other.BitIndexedParameters))
                   && MirroredBlock == other.MirroredBlock
                   && DualImagePartnerBlock == other.DualImagePartnerBlock
                   && ModifiedByPresetChange == other.ModifiedByPresetChange;
        }

        /// <summary>
        /// Each list element is hashed in order, which matches the ordered SequenceEqual in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(Offset);
            hashCode.Add(Name);
            hashCode.Add(SizeInWords);
            hashCode.Add(BitsPerWord);
            hashCode.Add(IsBigEndian);

            if (Parameters != null)
            {
                foreach (var parameter in Parameters)
                    hashCode.Add(parameter);
            }

            if (BitIndexedParameters != null)
            {
                foreach (var parameter in BitIndexedParameters)
                    hashCode.Add(parameter);
            }

            hashCode.Add(MirroredBlock);
            hashCode.Add(DualImagePartnerBlock);
            hashCode.Add(ModifiedByPresetChange);
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// The method returns null for any parameter that is not a primary split source. For a
        /// primary, it returns the continuation named by SplitSourceSecondaryParameter. It throws
        /// if that parameter is missing, has no back reference to a primary, or is itself extended
        /// further, so a split covers at most two parameters.
        /// </summary>
        public BitIndexedParameter? GetContinuationOfParameter(BitIndexedParameter primarySplitSourceParameter)
        {
            if (!primarySplitSourceParameter.IsPrimarySplitSourceParameter)
                return null;

            // SingleOrDefault also throws if two parameters in the block share the continuation's
            // name.
            if (BitIndexedParameters.SingleOrDefault(n => n.Name == primarySplitSourceParameter.SplitSourceSecondaryParameter) is not { } extendedParameter)
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Memory block '{Name}' contains parameter '{primarySplitSourceParameter}', but its extended parameter '{primarySplitSourceParameter.SplitSourceSecondaryParameter}' could not be found."));

            if (extendedParameter.SplitSourcePrimaryParameter == null)
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Memory block '{Name}' contains primary parameter '{primarySplitSourceParameter}' and extended parameter '{primarySplitSourceParameter.SplitSourceSecondaryParameter}', but the extended parameter does not point back to the primary."));

            if (extendedParameter.IsPrimarySplitSourceParameter)
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Memory block '{Name}' contains an extended parameter '{extendedParameter.Name}' that is further extended by {extendedParameter.SplitSourceSecondaryParameter}, which is not allowed."));

            return extendedParameter;
        }
    }
}
