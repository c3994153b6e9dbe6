using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Specifies how to encode/decode and validate a byte value
    /// </summary>
    public class ByteElementDefinition : ElementDefinition<byte>, IEquatable<ByteElementDefinition>
    {
        /// <summary>
        /// All encoding, decoding and range checking is delegated to this unsigned integer
        /// definition; the byte casts below depend on its bounds staying within 0 to 255.
        /// </summary>
        private readonly IntegerElementDefinition _wrapped;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteElementDefinition"/> class.
        /// </summary>
        /// <param name="contextIndex">Index of the context this element belongs to.</param>
        /// <param name="groupIndex">Index of the group this element belongs to.</param>
        /// <param name="parameterIndex">Index of the parameter this element belongs to.</param>
        /// <param name="elementIndex">Index of the element this definition is associated with.</param>
        /// <param name="bitCount">Length of this property in this decoded value.</param>
        /// <param name="minValue">The minimum value of the parameter.</param>
        /// <param name="maxValue">The maximum value of the parameter.</param>
        /// <param name="isReadOnly">Does this definition belong to a read-only parameter?</param>
        public ByteElementDefinition(int contextIndex, int groupIndex, int parameterIndex, int elementIndex, byte bitCount, byte minValue, byte maxValue, bool isReadOnly = false) : base(isReadOnly)
        {
            // bitCount may be less than 8, so the wrapped range check and encoding work on that
            // many bits, not a full byte.
            this._wrapped = new IntegerElementDefinition(contextIndex, groupIndex, parameterIndex, elementIndex, bitCount, false, minValue, maxValue, false, isReadOnly);
        }

        /// <inheritdoc cref="IElementDefinition" />
        public override ElementKey DefinitionKey => this._wrapped.DefinitionKey;

        /// <inheritdoc cref="IElementDefinition" />
        public override int BitCount => this._wrapped.BitCount;

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override byte MinValue => (byte)this._wrapped.MinValue;

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override byte MaxValue => (byte)this._wrapped.MaxValue;

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override byte DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            // The cast drops bits above 8; it cannot lose anything as long as bitCount stays at 8
            // or less.
            return (byte)this._wrapped.DecodeValue(buffer, outOfRange);
        }
        
        /// <inheritdoc cref="ElementDefinition{T}" />
        public override byte[] EncodeValue(byte value, OutOfRangeCallback outOfRange)
        {
            return this._wrapped.EncodeValue(value, outOfRange);
        }

        /// <inheritdoc cref="IElementDefinition" />
        public override byte Cast(object obj) => Convert.ToByte(obj, CultureInfo.InvariantCulture);
        public override object CastAsObject(object obj) => Cast(obj);

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            // This goes through operator ==, which calls the typed Equals, so both paths use the
            // same comparison of the wrapped definitions.
            return (obj is ByteElementDefinition other && this == other);
        }

        public override int GetHashCode() => this._wrapped?.GetHashCode() ?? 0;

        public bool Equals(ByteElementDefinition other)
        {
            if (other is null) return false;
            return this._wrapped.Equals(other._wrapped);
        }

        public static bool operator ==(ByteElementDefinition left, ByteElementDefinition right)
        {
            if (left is null) return right is null;
            return left.Equals(right);
        }

        public static bool operator !=(ByteElementDefinition a, ByteElementDefinition b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Creates a new instance of <see cref="ByteElementDefinition"/> from the specified <paramref name="parameter"/>.
        /// </summary>
        /// <param name="contextIndex">Index of the context this element belongs to.</param>
        /// <param name="groupIndex">Index of the group this element belongs to.</param>
        /// <param name="parameter">The parameter this element belongs to.</param>
        /// <param name="elementIndex">Index of the element this definition is associated with.</param>
        /// <returns>A new instance of <see cref="ByteElementDefinition"/>.</returns>
        /// <remarks>The <see cref="ILogicalParameter"/> object must have the following properties set: 
        /// <list type="bullet"><item><see cref="IParameterProperties.Min"/></item>
        /// <item><see cref="IParameterProperties.Max"/></item></list></remarks>
        /// <exception cref="InvalidOperationException">
        /// <see cref="ILogicalParameter.DecodedType"/> is not <see cref="ParameterType.Byte"/> or <see cref="ParameterType.Utf8"/>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// maximum value is greater than byte.MaxValue (255)
        /// </exception>
        public static ByteElementDefinition Create(ushort contextIndex, ushort groupIndex,
            ILogicalParameter parameter, int elementIndex)
        {
            // Both null checks run before any property is read, so the errors name the missing
            // object.
            parameter.ThrowIfNull(nameof(parameter));
            parameter.Properties.ThrowIfNull(nameof(parameter.Properties));

            if (parameter.DecodedType != ParameterType.Byte && parameter.DecodedType != ParameterType.Utf8)
                throw new InvalidOperationException(FormattableString.Invariant($"The byte parameter {parameter.Name} has an incorrect DecodedType={parameter.DecodedType}, expected {ParameterType.Utf8} or {ParameterType.Byte}"));

            // Only Max is checked; Min is cast to byte below without a check, so a negative Min or
            // one above 255 wraps around.
            if (parameter.Properties.Max > byte.MaxValue)
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"The byte parameter {parameter.Name} has a max value greater than {byte.MaxValue}, Max={parameter.Properties.Max}"));

            // The bit count per element is the total bit count divided evenly by ElementCount,
            // with integer division dropping any remainder. For example, 32 bits over 4 elements
            // gives 8 bits each.
            return new ByteElementDefinition(
                contextIndex: contextIndex,
                groupIndex: groupIndex,
                parameterIndex: parameter.Index,
                elementIndex: elementIndex,
                bitCount: (byte)(parameter.GetBitCount() / parameter.ElementCount),
                minValue: (byte)parameter.Properties.Min,
                maxValue: (byte)parameter.Properties.Max,
                isReadOnly: parameter.IsReadOnly);
        }
    }
}
