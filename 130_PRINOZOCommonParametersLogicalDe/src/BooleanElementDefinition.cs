using System;
using System.Globalization;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Specifies how to encode/decode and validate a bool value
    /// </summary>
    public class BooleanElementDefinition : ElementDefinition<bool>, IEquatable<BooleanElementDefinition>
    {
        /// <summary>
        /// All encoding, decoding and range checking is delegated to this one-bit integer
        /// definition, so key, bit count and bounds always match it.
        /// </summary>
        private readonly IntegerElementDefinition _wrapped;

        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanElementDefinition"/> class.
        /// </summary>
        /// <param name="contextIndex">Index of the context this element belongs to.</param>
        /// <param name="groupIndex">Index of the group this element belongs to.</param>
        /// <param name="parameterIndex">Index of the parameter this element belongs to.</param>
        /// <param name="elementIndex">Index of the element this definition is associated with.</param>
        /// <param name="minValue">The minimum value of the parameter, false = 0, true = 1.</param>
        /// <param name="maxValue">The maximum value of the parameter, true = 1.</param>
        /// <param name="isReadOnly">Does this definition belong to a read-only parameter?</param>
        public BooleanElementDefinition(int contextIndex, int groupIndex, int parameterIndex, int elementIndex, int minValue = 0, int maxValue = 1, bool isReadOnly = false) : base(isReadOnly)
        {
            // The bit count is fixed at 1 here, whatever the parameter's IntegerBitCount says;
            // Create rejects any other count before this constructor is reached.
            this._wrapped = new IntegerElementDefinition(contextIndex, groupIndex, parameterIndex, elementIndex, 1, false, minValue, maxValue, false, isReadOnly);
        }

        /// <inheritdoc cref="IElementDefinition" />
        public override ElementKey DefinitionKey => this._wrapped.DefinitionKey;

        /// <inheritdoc cref="IElementDefinition" />
        public override int BitCount => this._wrapped.BitCount;

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override bool MinValue => (this._wrapped.MinValue != 0);

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override bool MaxValue => (this._wrapped.MaxValue != 0);

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override bool DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            // Any nonzero decoded integer reads as true, so a raw 1 and any other nonzero value
            // both give true.
            return (this._wrapped.DecodeValue(buffer, outOfRange) != 0);
        }
        
        /// <inheritdoc cref="ElementDefinition{T}" />
        public override byte[] EncodeValue(bool value, OutOfRangeCallback outOfRange)
        {
            // The bool is range checked as 0 or 1 against the integer bounds, so a definition with
            // minValue 1 reports false as out of range.
            return this._wrapped.EncodeValue(value ? 1 : 0, outOfRange);
        }

        /// <inheritdoc cref="IElementDefinition" />
        public override bool Cast(object obj) => Convert.ToBoolean(obj, CultureInfo.InvariantCulture);
        public override object CastAsObject(object obj) => Cast(obj);

        /// <summary>
        /// Equality ignores the read-only flag held by the base class unless the wrapped definition
        /// also compares it; two definitions are equal when their wrapped integer definitions are.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as BooleanElementDefinition);

        /// <summary>
        /// The hash follows the wrapped definition, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode() => this._wrapped?.GetHashCode() ?? 0;

        public bool Equals(BooleanElementDefinition other)
        {
            if (other is null) return false;
            return this._wrapped.Equals(other._wrapped);
        }
        public static bool operator ==(BooleanElementDefinition left, BooleanElementDefinition right)
        {
            // Two nulls compare equal; a null left side never calls Equals.
            if (left is null) return right is null;
            return left.Equals(right);
        }

        public static bool operator !=(BooleanElementDefinition a, BooleanElementDefinition b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Creates a new <see cref="BooleanElementDefinition" />.
        /// </summary>
        /// <param name="contextIndex">Index of the context this element belongs to.</param>
        /// <param name="groupIndex">Index of the group this element belongs to.</param>
        /// <param name="parameter">The parameter this element belongs to.</param>
        /// <param name="elementIndex">Index of the element this definition is associated with.</param>
        /// <returns>A new instance of <see cref="BooleanElementDefinition"/>.</returns>
        /// <remarks>The <see cref="ILogicalParameter"/> object must have the following properties set: 
        /// <list type="bullet"><item><see cref="IParameterProperties.Min"/></item>
        /// <item><see cref="IParameterProperties.Max"/></item>
        /// <item><see cref="IParameterProperties.IntegerBitCount"/></item>
        /// <item><see cref="ILogicalParameter.DecodedType"/></item>
        /// <item><see cref="ILogicalParameter.IsReadOnly"/></item></list></remarks>
        /// <exception cref="InvalidOperationException">
        /// <see cref="IParameterProperties.IntegerBitCount"/> is not set
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <see cref="IParameterProperties.IntegerBitCount"/> is not 1
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// <see cref="ILogicalParameter.DecodedType"/> is not <see cref="ParameterType.Bool"/>
        /// </exception>
        public static BooleanElementDefinition Create(ushort contextIndex, ushort groupIndex, ILogicalParameter parameter, int elementIndex)
        {
            // Properties is read first, so a null parameter and null properties both raise
            // ArgumentNullException under the name of the parameter.
            var properties = parameter?.Properties ?? throw new ArgumentNullException(nameof(parameter));

            if (!properties.IntegerBitCount.HasValue)
                throw new InvalidOperationException(FormattableString.Invariant($"The parameter {parameter.Name} is missing a required property, IntegerBitCount={parameter.Properties.IntegerBitCount}"));

            // The HasValue check above runs first, so an unset count gives
            // InvalidOperationException rather than this range error.
            if (parameter.Properties.IntegerBitCount != 1)
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"The boolean parameter {parameter.Name} has an integer bit count other than one, IntegerBitCount={parameter.Properties.IntegerBitCount}"));

            if (parameter.DecodedType != ParameterType.Bool)
                throw new InvalidOperationException(FormattableString.Invariant($"The boolean parameter {parameter.Name} has an incorrect DecodedType={parameter.DecodedType}"));

            // Min and Max are cast to int without a range check here; the wrapped integer
            // definition receives whatever the cast yields.
            return new BooleanElementDefinition(
                contextIndex: contextIndex,
                groupIndex: groupIndex,
                parameterIndex: parameter.Index,
                elementIndex: elementIndex,
                minValue: (int)parameter.Properties.Min,
                maxValue: (int)parameter.Properties.Max,
                isReadOnly: parameter.IsReadOnly);
        }
    }
}
