using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Provides encoding and decoding services for an enum-
    /// granted firmware parameter. 
    /// </summary>
    public class EnumElementDefinition : ElementDefinition<string>, IEquatable<EnumElementDefinition>
    {
        #region Private Fields

        /// <summary>
        /// The enum is stored as an unsigned integer of sizeInBits bits. Names are mapped to
        /// integers and the wrapped definition does the bit work.
        /// </summary>
        private readonly IntegerElementDefinition _wrapped;
        private readonly IDictionary<string, int> _enumerators;
        /// <summary>
        /// Set on every decode for use by the throwing callback below. Because it is shared per
        /// instance, concurrent decodes can see each other's callback.
        /// </summary>
        private OutOfRangeCallback _outOfRangeCallback;

        #endregion

        #region Constructors

        /// <summary>
        /// Primary constructor for an EnumElementDefinition for use when the definition
        /// will be stored in the constructing instance of this class.
        /// </summary>
        /// <param name="contextIndex">The multiset index of the parameter.</param>
        /// <param name="groupIndex">The group index of the parameter.</param>
        /// <param name="parameterIndex">The parameter index.</param>
        /// <param name="elementIndex">The element index. This parameter is zero-based.</param>
        /// <param name="minValue">The firmware's minimum value it is known to expect when decoding.</param>
        /// <param name="maxValue">The firmware's maximum value it is known to expect when decoding.</param>
        /// <param name="sizeInBits">The firmware's size as truncated bits (the minimum bit-size necessary to represent the value space of the enumerators).</param>
        /// <param name="enumerators">The enumerators for this enum.</param>
        /// <param name="isReadOnly">A value indicating whether or not the parameter is read-only.</param>
        public EnumElementDefinition(
            int contextIndex,
            int groupIndex,
            int parameterIndex,
            int elementIndex,
            int minValue,
            int maxValue,
            int sizeInBits,
            IReadOnlyDictionary<string, int> enumerators,
            bool isReadOnly = default)
            : base(isReadOnly)
        {
            _wrapped = new IntegerElementDefinition(
                contextIndex, 
                groupIndex, 
                parameterIndex, 
                elementIndex, 
                (byte)sizeInBits, 
                false,
                minValue, 
                maxValue,
                false,
                isReadOnly);

            // Names are looked up case-insensitively, while Cast returns the spelling stored in
            // the dictionary.
            _enumerators = new Dictionary<string, int>(enumerators.Count, StringComparer.OrdinalIgnoreCase);
            foreach (var enumerator in enumerators)
            {
                _enumerators.Add(enumerator.Key, enumerator.Value);
            }
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ElementKey DefinitionKey
        {
            get { return _wrapped.DefinitionKey; }
        }

        /// <inheritdoc />
        public override int BitCount
        {
            get { return _wrapped.BitCount; }
        }

        /// <inheritdoc />
        public override string MinValue
        {
            // Range is carried by the wrapped integer definition, so the string min and max are
            // null.
            get { return null; }
        }

        /// <inheritdoc />
        public override string MaxValue
        {
            get { return null; }
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override string DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            _outOfRangeCallback = outOfRange;
            // An out-of-range integer calls the caller's callback and then always throws, so an
            // enum decode never clamps. The caller's callback must not be null, since it is
            // invoked directly.
            var decodedInteger = _wrapped.DecodeValue(buffer, ThrowDueToEncodedValueBeingOutOfRange);

            // An in-range integer with no matching name throws from First. If several names share
            // a value, the first in enumeration order wins.
            return _enumerators.First(kvp => kvp.Value == decodedInteger).Key;
        }

        /// <remarks>
        /// This method is passed to the wrapped IntegerElementDefinition when decoding
        /// in order to throw an InvalidDataException for an out-of-range value.
        /// </remarks>
        private void ThrowDueToEncodedValueBeingOutOfRange(
            IElementDefinition sender,
            OutOfRangeOperation operation,
            object value,
            object minValue,
            object maxValue)
        {
            _outOfRangeCallback(sender, operation, value, minValue, maxValue);

            throw new InvalidDataException(
                FormattableString.Invariant($"Cannot decode the enumeration because the encoded value '{value}' is out of range. MinValue: {minValue}, MaxValue: {maxValue}."));
        }

        /// <inheritdoc />
        public override byte[] EncodeValue(string value, OutOfRangeCallback outOfRange)
        {
            int intToEncode;

            if (!_enumerators.TryGetValue(value, out intToEncode))
            {
                // The bounds reported are the first and last names in dictionary order, not by
                // numeric value.
                outOfRange(
                    this,
                    OutOfRangeOperation.Set,
                    value,
                    _enumerators.Keys.First(),
                    _enumerators.Keys.Last());

                throw new InvalidOperationException(
                    FormattableString.Invariant($"Cannot encode the enumerator '{value}' because it is not part of the enumeration."));
            }

            return _wrapped.EncodeValue(intToEncode, outOfRange);
        }

        /// <inheritdoc />
        public override string Cast(object obj) => CapitalizeEnumeratorName((string)obj);

        /// <inheritdoc />
        public override object CastAsObject(object obj) => Cast(obj);

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as EnumElementDefinition;
            return other != null
                   && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Only the wrapped integer definition decides equality and hash, so two enums with
            // different names but the same layout are equal.
            return _wrapped?.GetHashCode() ?? 0;
        }

        public bool Equals(EnumElementDefinition other)
        {
            if (other == null)
            {
                return false;
            }

            return _wrapped.Equals(other._wrapped);
        }

        /// <see cref="object.Equals(object)" />
        public static bool operator ==(
            EnumElementDefinition left,
            EnumElementDefinition right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        /// <see cref="object.Equals(object)" />
        public static bool operator !=(
            EnumElementDefinition a,
            EnumElementDefinition b) => !(a == b);

        public static EnumElementDefinition Create(ushort contextIndex, ushort groupIndex, ILogicalParameter parameter, int elementIndex)
        {
            var properties = parameter?.Properties ?? throw new ArgumentNullException(nameof(parameter));
            if (properties.GetEnumerationValues() == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The parameter {parameter.Name} is missing enumeration values."));
            }

            if (parameter.DecodedType != ParameterType.Enumeration)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The enum parameter {parameter.Name} has an incorrect decoded type, DecodedType={parameter.DecodedType}."));
            }

            var logicalProperties = parameter.Properties;
            // Min and Max are converted to int, so fractional bounds are rounded by
            // Convert.ToInt32.
            return new EnumElementDefinition(contextIndex, groupIndex, parameter.Index, elementIndex, Convert.ToInt32(logicalProperties.Min), Convert.ToInt32(logicalProperties.Max), logicalProperties.SizeInBits, properties.GetEnumerationValues(), parameter.IsReadOnly);
        }

        private string CapitalizeEnumeratorName(string caseInsensitiveEnumeratorName)
        {
            foreach (var enumerator in _enumerators.Keys)
            {
                // Returns the stored spelling, such as "Auto" for "auto", and throws for unknown
                // names.
                if (enumerator.Equals(caseInsensitiveEnumeratorName, StringComparison.OrdinalIgnoreCase))
                {
                    return enumerator;
                }
            }

            throw new InvalidOperationException(FormattableString.Invariant($"The enumerator '{caseInsensitiveEnumeratorName}' does not exist in the enumeration."));
        }

        #endregion
    }
}
