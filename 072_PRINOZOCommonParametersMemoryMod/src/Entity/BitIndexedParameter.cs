using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;
using static System.FormattableString;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    /// <summary>
    ///  A parameter that does not align to byte boundaries.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(
        Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences,
        FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public record BitIndexedParameter : IDeepCloneable<BitIndexedParameter>, IEquatable<BitIndexedParameter>
    {
        /// <summary>
        /// Gets or sets the type of the collection.
        /// </summary>
        /// <value>The type of the collection.</value>
        [JsonProperty, ProtoMember(1)]
        public BitIndexedCollectionType CollectionType { get; set; }

        /// <summary>
        /// Gets or sets the number of elements in an indexed collection.
        /// </summary>
        /// <value>The element count.</value>
        [JsonProperty, ProtoMember(2)]
        public uint ElementCount { get; set; }

        /// <summary>
        /// Gets or sets the number of bits designated for the integer portion of a fixed-point parameter. May be zero.
        /// </summary>
        /// <value>The number of integer bits.</value>
        [JsonProperty, ProtoMember(3), YAXAttributeForClass]
        public byte IntegerBits { get; set; }

        /// <summary>
        /// Gets or sets the number of sign bits.
        /// </summary>
        /// <value>The sign bits.</value>
        [JsonProperty, ProtoMember(4), YAXAttributeForClass]
        public byte SignBits { get; set; }

        /// <summary>
        /// Gets or sets the number of bits designated for the fractional portion of a fixed-point parameter. May be zero.
        /// </summary>
        /// <value>The number of fractional bits.</value>
        [JsonProperty, ProtoMember(5), YAXAttributeForClass]
        public byte FractionalBits { get; set; }

        /// <summary>
        /// Gets or sets the index of the most significant bit.
        /// </summary>
        /// <value>The index of the most significant bit.</value>
        [JsonProperty, ProtoMember(6), YAXAttributeForClass]
        public byte MostSignificantBitIndex { get; set; }

        /// <summary>
        /// Gets or sets the byte offset of the byte in which resides the most significant bit.
        /// </summary>
        /// <value>The byte offset.</value>
        [JsonProperty, ProtoMember(7), YAXAttributeForClass]
        public uint ByteOffset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BitIndexedParameter"/> is read-only.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        [JsonProperty, ProtoMember(8), YAXAttributeForClass]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty, ProtoMember(9), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string? Name { get; set; }

        /// <summary>
        /// Identifies MSbit Parameter if this is a split-source parameter.
        /// </summary>
        /// <value>The split source secondary parameter.</value>
        [JsonProperty, ProtoMember(10), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string? SplitSourceSecondaryParameter { get; set; }

        /// <summary>
        /// Identifies LSbit Parameter if this is a split-source parameter.
        /// </summary>
        /// <value>The split source primary parameter.</value>
        [JsonProperty, ProtoMember(11), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string? SplitSourcePrimaryParameter { get; set; }

        /// <summary>
        /// Raw per-element minimums, serialized directly so the lazily filled defaults of Mins are
        /// never written out unless they were read first.
        /// </summary>
        [JsonProperty, ProtoMember(12), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        private double[]? _mins;

        /// <summary>
        /// Raw per-element maximums; null until set or until Maxes is first read.
        /// </summary>
        [JsonProperty, ProtoMember(13), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        private double[]? _maxes;

        /// <summary>
        /// Raw per-element defaults; null until set or until Defaults is first read.
        /// </summary>
        [JsonProperty, ProtoMember(14), YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        private double[]? _defaults;

        /// <summary>
        /// Gets or sets the type of the parameter.
        /// </summary>
        /// <value>The type of the parameter.</value>
        [JsonProperty, ProtoMember(15), YAXAttributeForClass]
        public ParameterType ParameterType { get; set; }

        /// <summary>
        /// Gets or sets the unused bits that are allocated between elements if this is an element-based collection.
        /// </summary>
        /// <value>The unused bits between elements.</value>
        [JsonProperty, ProtoMember(16)]
        public uint UnusedBitsBetweenElements { get; set; }

        /// <summary>
        /// Gets a value indicating whether this parameter is a split-source parameter and is the primary parameter.
        /// </summary>
        [YAXDontSerialize]
        public bool IsPrimarySplitSourceParameter => SplitSourceSecondaryParameter != null;

        /// <summary>
        /// Gets a value indicating whether this parameter is a split-source parameter and is the secondary parameter.
        /// </summary>
        [YAXDontSerialize]
        public bool IsSecondarySplitSourceParameter => SplitSourcePrimaryParameter != null;

        /// <summary>
        /// Describes the minimum allowed values for each parameter element within the index array or this parameter.
        /// </summary>
        [YAXDontSerialize]
        public IReadOnlyList<double> Mins
        {
            // A null backing array is replaced on first read by ElementCount zeros, so reading
            // changes equality and hash results from then on.
            get => _mins ??= new double[ElementCount];
            // Assigning null clears the array, and the next read rebuilds it from the current
            // ElementCount.
            set => _mins = value?.AsArray();
        }

        /// <summary>
        /// Describes the maximum allowed values for each parameter element within the index array or this parameter.
        /// </summary>
        [YAXDontSerialize]
        public IReadOnlyList<double> Maxes
        {
            // Fills lazily with the largest unsigned value that fits in IntegerBits, e.g. 255 for
            // 8 bits; sign and fractional bits are not considered.
            get
            {
                // ElementCount and IntegerBits are read at this moment, so changing them after the
                // first read does not resize or refill the array.
                if (_maxes == null)
                {
                    _maxes = new double[ElementCount];
                    _maxes.FillWith(BitUtils.MaxUInt64ValueForBits(IntegerBits));
                }

                return _maxes;
            }
            set => _maxes = value?.AsArray();
        }

        /// <summary>
        /// Describes the default values for each parameter element within the index array or this parameter.
        /// </summary>
        [YAXDontSerialize]
        public IReadOnlyList<double> Defaults
        {
            // As with Mins, a first read of a null array stores ElementCount zeros.
            get => _defaults ??= new double[ElementCount];
            set => _defaults = value?.AsArray();
        }

        /// <summary>
        /// Gets the number of bits per element.
        /// </summary>
        /// <value>The bits per element.</value>
        [YAXDontSerialize]
        public byte BitsPerElement => (byte) (SignBits + IntegerBits + FractionalBits);

        /// <summary>
        /// Gets the total bits.
        /// </summary>
        /// <value>The total bits.</value>
        [YAXDontSerialize]
        public uint TotalBits => (BitsPerElement * ElementCount) + ((ElementCount - 1) * UnusedBitsBetweenElements);

        /// <summary>
        /// Gets the byte offset of the byte in which resides the least significant bit.
        /// </summary>
        /// <value>The end byte offset.</value>
        [YAXDontSerialize]
        public uint EndByteOffset =>
            ByteOffset + (uint) (((7 - MostSignificantBitIndex) + TotalBits - 1) / 8);

        /// <summary>
        /// Overrides the record's equality contract so derived types compare the same way as the
        /// base unless they override it again.
        /// </summary>
        [YAXDontSerialize]
        protected virtual Type EqualityContract => typeof(BitIndexedParameter);

        /// <summary>
        /// Initializes a new instance of the <see cref="BitIndexedParameter"/> class with default settings.
        /// </summary>
        public BitIndexedParameter()
        {
            // Default settings.
            ElementCount = 1;
            // Eight unsigned integer bits with no sign or fraction gives one byte per element by
            // default.
            IntegerBits = 8;
            FractionalBits = 0;
            IsReadOnly = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitIndexedParameter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="byteOffset">The byte offset.</param>
        /// <param name="mostSignificantBitIndex">Index of the most significant bit.</param>
        /// <param name="integerBits">The integer bits.</param>
        /// <param name="elementCount">The element count.</param>
        /// <param name="collectionType">The type of the collection.</param>
        /// <param name="mins">The mins.</param>
        /// <param name="maxes">The maxes.</param>
        /// <param name="defaults">The defaults.</param>
        /// <param name="parameterType">The type of the parameter.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">integerBits - There must be at least one integer bit.</exception>
        public BitIndexedParameter(
            string name,
            uint byteOffset,
            byte mostSignificantBitIndex,
            byte integerBits,
            uint elementCount = 1,
            BitIndexedCollectionType collectionType = BitIndexedCollectionType.None,
            double[]? mins = null,
            double[]? maxes = null,
            double[]? defaults = null,
            ParameterType parameterType = ParameterType.FixedPoint)
        {
            // A zero width would leave the value with no integer part, so the constructor rejects
            // it, although the parameterless constructor and the setter do not.
            if (integerBits == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(integerBits));
            }
            // Zero elements would make TotalBits wrap around through ElementCount - 1.
            if (elementCount == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(elementCount));
            }
            // A single element must use None, and several elements must name a collection type, so
            // the two always agree when built through this constructor.
            if (elementCount == 1 && collectionType != BitIndexedCollectionType.None)
            {
                throw new InvalidOperationException(
                    nameof(collectionType) + " may not be specified for single element parameter.");
            }
            if (elementCount != 1 && collectionType == BitIndexedCollectionType.None)
            {
                throw new InvalidOperationException(
                    nameof(collectionType) + " must be specified for multiple element parameter.");
            }

            // A null name passed here is stored as null, and GetParameterKeys then uses it as is.
            Name = name;

            // Passing null leaves each array unset so the getters fill it with defaults on first
            // read.
            Mins = mins;
            Maxes = maxes;
            Defaults = defaults;

            // SignBits, FractionalBits and UnusedBitsBetweenElements are not set here and stay
            // zero.
            ByteOffset = byteOffset;
            IntegerBits = integerBits;
            ElementCount = elementCount;
            ParameterType = parameterType;
            CollectionType = collectionType;
            MostSignificantBitIndex = mostSignificantBitIndex;
        }

        /// <summary>
        /// Gets parameter keys for this parameter.
        /// </summary>
        /// <param name="bankName">Bank name to use when creating keys.</param>
        /// <param name="blockName">Block name to use when creating keys.</param>
        public IEnumerable<ParameterKey> GetParameterKeys(string bankName, string blockName)
        {
            // Only PerMemory collections get a separate key for each element; every other
            // collection type shares one key under the bare name.
            if (CollectionType != BitIndexedCollectionType.PerMemory)
            {
                yield return new ParameterKey(
                    bankName,
                    blockName,
                    Name);
            }
            else
            {
                // Element keys are prefixed with a tilde and the index, e.g. "~2 Gain", formatted
                // with invariant culture.
                for (var i = 0; i < ElementCount; i++)
                {
                    yield return new ParameterKey(
                        bankName,
                        blockName,
                        $"{Invariant($"~{i} {Name}")}");
                }
            }
        }

        ///<inheritdoc />
        public BitIndexedParameter DeepClone() => this with { };

        ///<inheritdoc />
        public virtual bool Equals(BitIndexedParameter? other) =>
            ReferenceEquals(this, other) ||
            (other is not null &&
             CollectionType == other.CollectionType &&
             ElementCount == other.ElementCount &&
             IntegerBits == other.IntegerBits &&
             SignBits == other.SignBits &&
             FractionalBits == other.FractionalBits &&
             MostSignificantBitIndex == other.MostSignificantBitIndex &&
             ByteOffset == other.ByteOffset &&
             IsReadOnly == other.IsReadOnly &&
             Name == other.Name &&
             SplitSourceSecondaryParameter == other.SplitSourceSecondaryParameter &&
             SplitSourcePrimaryParameter == other.SplitSourcePrimaryParameter &&
             (_mins is null ? other._mins is null : other._mins is not null && _mins.SequenceEqual(other._mins)) &&
             (_maxes is null ? other._maxes is null : other._maxes is not null && _maxes.SequenceEqual(other._maxes)) &&
             (_defaults is null ? other._defaults is null : other._defaults is not null && _defaults.SequenceEqual(other._defaults)) &&
             ParameterType == other.ParameterType &&
             UnusedBitsBetweenElements == other.UnusedBitsBetweenElements);

        ///<inheritdoc />
        public override int GetHashCode()
        {
            // The fields are added in the same order and set as Equals compares them, so equal
            // instances hash alike.
            var hashCode = new HashCode();
            hashCode.Add(CollectionType);
            hashCode.Add(ElementCount);
            hashCode.Add(IntegerBits);
            hashCode.Add(SignBits);
            hashCode.Add(FractionalBits);
            hashCode.Add(MostSignificantBitIndex);
            hashCode.Add(ByteOffset);
            hashCode.Add(IsReadOnly);
            hashCode.Add(Name);
            hashCode.Add(SplitSourceSecondaryParameter);
            hashCode.Add(SplitSourcePrimaryParameter);

            // Array contents are hashed element by element so equal sequences in different arrays
            // give the same hash.
            if (_mins != null)
            {
                foreach (var min in _mins)
                {
                    hashCode.Add(min);
                }
            }

            if (_maxes != null)
            {
                foreach (var max in _maxes)
                {
                    hashCode.Add(max);
                }
            }

            if (_defaults != null)
            {
                foreach (var defaultValue in _defaults)
                {
                    hashCode.Add(defaultValue);
                }
            }

            hashCode.Add(ParameterType);
            hashCode.Add(UnusedBitsBetweenElements);
            return hashCode.ToHashCode();
        }

        ///<inheritdoc />
        public override string ToString() =>
            $"{nameof(BitIndexedParameter)} {{ {nameof(CollectionType)} = {CollectionType}, {nameof(ElementCount)} = {ElementCount}, " +
            $"{nameof(IntegerBits)} = {IntegerBits}, {nameof(SignBits)} = {SignBits}, {nameof(FractionalBits)} = {FractionalBits}, " +
            $"{nameof(MostSignificantBitIndex)} = {MostSignificantBitIndex}, {nameof(ByteOffset)} = {ByteOffset}, " +
            $"{nameof(IsReadOnly)} = {IsReadOnly}, {nameof(Name)} = {Name}, " +
            $"{nameof(SplitSourceSecondaryParameter)} = {SplitSourceSecondaryParameter}, " +
            $"{nameof(SplitSourcePrimaryParameter)} = {SplitSourcePrimaryParameter}, " +
            $"_mins = {_mins}, _maxes = {_maxes}, _defaults = {_defaults}, " +
            $"{nameof(ParameterType)} = {ParameterType}, {nameof(UnusedBitsBetweenElements)} = {UnusedBitsBetweenElements}, " +
            $"{nameof(BitsPerElement)} = {BitsPerElement}, {nameof(TotalBits)} = {TotalBits}, {nameof(EndByteOffset)} = {EndByteOffset} }}";
    }
}
