/*
 * Pairs a non-volatile address range with an equally sized volatile range that mirrors it, and can
 * be serialized through YAXLib, Json.NET and protobuf-net. The two-argument constructor enforces
 * equal bit counts, while the parameterless one leaves both ranges null for deserializers to fill.
 * Merge joins two areas when OverlapsOrIsAdjacentTo holds, combining each side's ranges within its
 * own bank. AsSourceDestinationPair orders the two ranges so that the range in the named bank
 * comes first.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences, FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("MirroredRange")]
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    public class MirroredBufferArea : IEquatable<MirroredBufferArea>
    {
        [JsonProperty]
        [ProtoMember(1)]
        public readonly MemoryAddressRange NonVolatileRange;

        [JsonProperty]
        [ProtoMember(2)]
        public readonly MemoryAddressRange VolatileRange;

        public MirroredBufferArea(MemoryAddressRange nonVolatileRange, MemoryAddressRange volatileRange)
        {
            // Sizes are compared in bits, so the two ranges must match exactly; for example, 16
            // bits against 8 bits throws.
            if (nonVolatileRange.Range.BitCount != volatileRange.Range.BitCount)
                throw new ArgumentException("Volatile and non-volatile address ranges must be the same size.");

            NonVolatileRange = nonVolatileRange;
            VolatileRange = volatileRange;
        }

        // Default parameter-less constructor needed for serialization.
        public MirroredBufferArea()
        {
        }

        /// <summary>
        /// Positive when the volatile copy sits at a higher byte index. For example, non-volatile
        /// at byte 0x100 and volatile at byte 0x500 gives 0x400. It is derived from the two ranges,
        /// so it is kept out of the XML.
        /// </summary>
        [YAXDontSerialize]
        public int ByteOffsetFromNonVolatileToVolatile => VolatileRange.Range.ByteIndex - NonVolatileRange.Range.ByteIndex;

        /// <summary>
        /// Only the volatile ranges are tested for overlap or adjacency. Requiring an equal offset
        /// and equal banks on both sides is what lets Merge combine the non-volatile ranges in the
        /// same step.
        /// </summary>
        public bool OverlapsOrIsAdjacentTo(MirroredBufferArea other)
            => VolatileRange.Range.OverlapsOrIsAdjacentTo(other.VolatileRange.Range)
               && ByteOffsetFromNonVolatileToVolatile == other.ByteOffsetFromNonVolatileToVolatile
               && VolatileRange.MemoryBank == other.VolatileRange.MemoryBank
               && NonVolatileRange.MemoryBank == other.NonVolatileRange.MemoryBank;

        public Tuple<MemoryAddressRange, MemoryAddressRange> AsSourceDestinationPair(string sourceMemoryBankName)
        {
            // The non-volatile bank is checked first, so if both ranges are in the named bank, the
            // non-volatile range becomes the source. Returns null when neither bank matches.
            if (NonVolatileRange.MemoryBank == sourceMemoryBankName)
                return Tuple.Create(NonVolatileRange, VolatileRange);
            
            if (VolatileRange.MemoryBank == sourceMemoryBankName)
                return Tuple.Create(VolatileRange, NonVolatileRange);

            return null;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} <-> {1}", NonVolatileRange, VolatileRange);

        #region Equality Members

        public bool Equals(MirroredBufferArea other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Static object.Equals tolerates null ranges, as left by the parameterless
            // constructor, and otherwise defers to the ranges' own Equals.
            return Equals(NonVolatileRange, other.NonVolatileRange) && Equals(VolatileRange, other.VolatileRange);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Exact type match, so an instance of a derived class never equals a base instance.
            if (obj.GetType() != GetType())
                return false;

            return Equals((MirroredBufferArea)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null ranges contribute 0, matching how Equals treats null ranges.
                return ((NonVolatileRange != null ? NonVolatileRange.GetHashCode() : 0) * 397) ^ (VolatileRange != null ? VolatileRange.GetHashCode() : 0);
            }
        }

        #endregion

        public static MirroredBufferArea Merge(MirroredBufferArea a, MirroredBufferArea b)
        {
            // Returns null instead of throwing when the areas cannot be merged, so callers must
            // check the result.
            if (!a.OverlapsOrIsAdjacentTo(b))
                return null;

            // The bank is taken from a alone; OverlapsOrIsAdjacentTo has already required b to use
            // the same banks.
            var nonVolatileRange = new MemoryAddressRange(a.NonVolatileRange.MemoryBank, a.NonVolatileRange.Range.CombineWith(b.NonVolatileRange.Range));
            var volatileRange = new MemoryAddressRange(a.VolatileRange.MemoryBank, a.VolatileRange.Range.CombineWith(b.VolatileRange.Range));

            // The constructor throws ArgumentException if the two combined ranges differ in bit
            // count.
            return new MirroredBufferArea(nonVolatileRange, volatileRange);
        }
    }
}
