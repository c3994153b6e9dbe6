/*
 * Describes one firmware parameter: its word offset, name, read-only flag, a fixed-point layout of
 * sign, integer and fractional bits, translator names and data, and a list of elements. It
 * serializes through protobuf, opt-in JSON and YAX XML as a "Parameter" element. ByteSize derives
 * the storage width from the bit layout. Equality and hashing cover only the scalar and name
 * fields, so Elements, TranslatorData and the runtime Translator do not affect them. DeepClone
 * creates new copies of the element list and the translator data.
 */
using System;
using System.Collections.Generic;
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
    [YAXSerializeAs("Parameter")]
    public record FirmwareParameter : IDeepCloneable<FirmwareParameter>
    {
        [JsonProperty]
        [ProtoMember(1)]
        [YAXAttributeForClass]
        public UInt32 WordOffset { get; set; }

        [JsonProperty]
        [ProtoMember(2)]
        [YAXAttributeForClass]
        public String Name { get; set; }

        [JsonProperty]
        [ProtoMember(4)]
        [YAXAttributeForClass]
        [YAXSerializeAs("IsReadOnly")]
        public Boolean IsReadOnly { get; set; }

        [JsonProperty]
        [ProtoMember(5)]
        [YAXAttributeForClass]
        public Byte SignBits { get; set; }

        [JsonProperty]
        [ProtoMember(6)]
        [YAXAttributeForClass]
        public Byte IntegerBits { get; set; }

        [JsonProperty]
        [ProtoMember(7)]
        [YAXAttributeForClass]
        public Byte FractionalBits { get; set; }

        [JsonProperty]
        [ProtoMember(8)]
        [YAXAttributeForClass]
        public Boolean Overlaps { get; set; }

        [JsonProperty]
        [ProtoMember(9)]
        [YAXSerializeAs("Translator")]
        public String TranslatorName { get; set; }

        [JsonProperty]
        [ProtoMember(10)]
        public TranslatorData TranslatorData { get; set; }

        [JsonProperty]
        [ProtoMember(11)]
        public List<ParameterElement> Elements { get; set; }

        /// <summary>
        /// Runtime-only object: it has no JsonProperty or ProtoMember and is excluded from YAX, so
        /// none of the three formats stores it, and DeepClone leaves the clone pointing at the same
        /// instance.
        /// </summary>
        [YAXDontSerialize]
        public ITranslator Translator { get; set; }

        [JsonProperty]
        [ProtoMember(12)]
        [YAXSerializeAs("AcousticTranslator")]
        public String AcousticTranslatorName { get; set; }

        [JsonProperty]
        [ProtoMember(13)]
        [YAXAttributeForClass]
        public ParameterType ParameterType { get; set; }

        [YAXDontSerialize]
        public Int32 ByteSize
        {
            // The byte-sized bit counts are summed as int, so the sum cannot overflow, and the
            // result is rounded up to whole bytes: 1 sign + 7 integer + 4 fractional bits = 12
            // bits, 12 / 8.0 = 1.5, giving 2; a layout with zero bits gives 0.
            get { return (Int32)Math.Ceiling((this.SignBits + this.IntegerBits + this.FractionalBits) / 8.0); }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Starts with an empty element list so callers can add elements without creating the list
        /// first.
        /// </summary>
        public FirmwareParameter()
        {
            this.Elements = new List<ParameterElement>();
        }

        /// <summary>
        /// Two parameters that differ only in Elements, TranslatorData or Translator compare equal.
        /// </summary>
        public virtual bool Equals(FirmwareParameter other) =>
            ReferenceEquals(this, other) || other is not null &&
            this.WordOffset == other.WordOffset &&
            this.Name == other.Name &&
            this.IsReadOnly == other.IsReadOnly &&
            this.SignBits == other.SignBits &&
            this.IntegerBits == other.IntegerBits &&
            this.FractionalBits == other.FractionalBits &&
            this.Overlaps == other.Overlaps &&
            this.TranslatorName == other.TranslatorName &&
            this.AcousticTranslatorName == other.AcousticTranslatorName &&
            this.ParameterType == other.ParameterType;

        /// <summary>
        /// Hashes the same fields Equals compares, so equal parameters hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(WordOffset);
            hashCode.Add(Name);
            hashCode.Add(IsReadOnly);
            hashCode.Add(SignBits);
            hashCode.Add(IntegerBits);
            hashCode.Add(FractionalBits);
            hashCode.Add(Overlaps);
            hashCode.Add(TranslatorName);
            hashCode.Add(AcousticTranslatorName);
            hashCode.Add(ParameterType);
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// The other properties are value types, strings or the shared Translator reference, and
        /// the `with` expression copies them as they are.
        /// </summary>
        public FirmwareParameter DeepClone()
        {
            return this with
            {
                Elements = Elements.DeepClone(),
                TranslatorData = TranslatorData?.DeepClone(),
            };
        }
    }
}
