using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// A point in time stored as an unsigned 32-bit count of whole seconds since UtcEpoch, so it
    /// covers roughly 2000 to 2136.
    /// </summary>
    public class DateTimeElementDefinition : ElementDefinition<DateTimeOffset>, IEquatable<DateTimeElementDefinition>
    {
        /// <summary>
        /// Internally, gets and sets on this type is handled use an UnsignedIntegerElementDefinition. This is
        /// the bit width of the integer type.
        /// </summary>
        private const byte UIntBitCount = 32;

        /// <summary>
        /// The epoch of this type, 2000-01-01 (midnight) UTC.
        /// </summary>
        public static readonly DateTimeOffset UtcEpoch = new DateTimeOffset(new DateTime(2000, 1, 1), TimeSpan.Zero);

        /// <summary>
        /// Wraps an UnsignedIntegerElementDefinition for encoding/decoding purposes.
        /// </summary>
        private readonly UnsignedIntegerElementDefinition _wrapped;

        /// <summary>
        /// Constructor for dates.
        /// </summary>
        /// <param name="contextIndex"></param>
        /// <param name="groupIndex"></param>
        /// <param name="parameterIndex"></param>
        /// <param name="elementIndex"></param>
        /// <param name="isReadOnly"></param>
        public DateTimeElementDefinition(int contextIndex, int groupIndex, int parameterIndex, int elementIndex, bool isReadOnly = false) : base(isReadOnly)
        {
            // Key, width and equality all come from the wrapped integer definition, and the range
            // is the full uint range.
            _wrapped = new UnsignedIntegerElementDefinition(contextIndex, groupIndex, parameterIndex, elementIndex, UIntBitCount, uint.MinValue, uint.MaxValue, isReadOnly);
        }

        /// <summary>
        /// Key identifying the element.
        /// </summary>
        public override ElementKey DefinitionKey => _wrapped.DefinitionKey;

        /// <summary>
        /// Definition bit count.
        /// </summary>
        public override int BitCount => _wrapped.BitCount;

        /// <summary>
        /// Smallest allowable value.
        /// </summary>
        public override DateTimeOffset MinValue => DecodeFromUint(_wrapped.MinValue);

        /// <summary>
        /// Largest allowable value.
        /// </summary>
        public override DateTimeOffset MaxValue => DecodeFromUint(_wrapped.MaxValue);

        /// <summary>
        /// Decodes bytes into an element object.
        /// </summary>
        /// <param name="buffer">Bytes o of data to search through.</param>
        public override DateTimeOffset DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            return DecodeFromUint(_wrapped.DecodeValue(buffer, outOfRange));
        }

        /// <summary>
        /// Converts the value to bytes.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override byte[] EncodeValue(DateTimeOffset value, OutOfRangeCallback outOfRange)
        {
            // Out-of-range times are reported through the callback and then clamped rather than
            // rejected.
            if (value < MinValue)
            {
                outOfRange(this, OutOfRangeOperation.Set, value, MinValue, MaxValue);
                value = MinValue;
            }
            else if (value > MaxValue)
            {
                outOfRange(this, OutOfRangeOperation.Set, value, MinValue, MaxValue);
                value = MaxValue;
            }

            // Fractional seconds are truncated by the uint cast. For example, 1.9 s after the
            // epoch encodes as 1.
            var secondsSinceEpoch = (value - UtcEpoch).TotalSeconds;
            return _wrapped.EncodeValue((uint) secondsSinceEpoch, outOfRange);
        }

        /// <summary>
        /// Casts the object to a DateTimeOffset. If he object is a DateTimeOffset already, it is returned. Else, the object
        /// is cast to a uint and then converted.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override DateTimeOffset Cast(object obj)
        {
            if (obj is DateTimeOffset offsetValue) return offsetValue;

            // Non-DateTimeOffset input is read as seconds since the epoch. Negative or too-large
            // numbers throw from Convert.ToUInt32.
            var longValue = Convert.ToUInt32(obj, CultureInfo.InvariantCulture);

            return DecodeFromUint(longValue);
        }

        public override object CastAsObject(object obj)
        {
            return Cast(obj);
        }

        /// <summary>
        /// Attempts to logically determine if the passed parameter object is equal to this one.
        /// Tests reference equality, and them equality over each member in turn.
        /// </summary>
        /// <param name="obj">Parameter object to compare to this one.</param>
        /// <returns>True if objects are consdiered equal.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;

            // Goes through operator ==, which calls Equals(DateTimeElementDefinition), so equality
            // rests on the wrapped definition alone, the same as the hash.
            return obj is DateTimeElementDefinition other && this == other;
        }

        /// <summary>
        /// Overrides default hash code functionality. Uses the hash code of _wrapped.
        /// </summary>
        /// <returns>Integer hash code value.</returns>
        public override int GetHashCode()
        {
            return _wrapped?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Determines logical equivalency between this DateTimeElementDefinition and another DateTimeElementDefinition.
        /// </summary>
        /// <param name="other">Other DateTimeElementDefinitino object.</param>
        /// <returns>True if both objects are equal.</returns>
        public bool Equals(DateTimeElementDefinition other)
        {
            if (other is null) return false;

            return _wrapped.Equals(other._wrapped);
        }

        /// <summary>
        /// Attempts to logically determine if this object is equal to another IElementDefinition object.
        /// This version is written to avoid null reference checks.
        /// Tests reference equality, then logical equals on the left object, then directly tests the right object if the left object is null.
        /// </summary>
        /// <param name="left">Left item for comparison.</param>
        /// <param name="right">Right item for comparison.</param>
        /// <returns>True if objects are equal.</returns>
        public static bool operator ==(DateTimeElementDefinition left, DateTimeElementDefinition right)
        {
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Attempts to logically determine if this object is not equal to another IElementDefinition object.
        /// The inverse of DateTimeElementDefinition.operator ==.
        /// </summary>
        /// <param name="a">Left item for comparison.</param>
        /// <param name="b">Right item for comparison.</param>
        /// <returns>True if objects are not equal.</returns>
        public static bool operator !=(DateTimeElementDefinition a, DateTimeElementDefinition b)
        {
            return !(a == b);
        }

        private static DateTimeOffset DecodeFromUint(uint secondsSinceEpoch)
        {
            // AddSeconds keeps the zero offset of UtcEpoch, so decoded values are always in UTC.
            return UtcEpoch.AddSeconds(secondsSinceEpoch);
        }

        public static DateTimeElementDefinition Create(ushort contextIndex, ushort groupIndex, ILogicalParameter parameter, int elementIndex)
        {
            parameter.ThrowIfNull(nameof(parameter));
            parameter.Properties.ThrowIfNull(nameof(parameter.Properties));

            if (parameter.DecodedType != ParameterType.DateTime) throw new InvalidOperationException($"The DateTime parameter {parameter.Name} has an incorrect DecodedType={parameter.DecodedType}, expected {ParameterType.DateTime}");
            if (!parameter.Properties.IntegerBitCount.HasValue) throw new InvalidOperationException($"The parameter {parameter.Name} is missing a required property, IntegerBitCount={parameter.Properties.IntegerBitCount}");
            // Only 32-bit storage is accepted, because the encoder always wraps a 32-bit unsigned
            // definition.
            if (parameter.Properties.IntegerBitCount.GetValueOrDefault() != UIntBitCount) throw new ArgumentOutOfRangeException($"The DateTime parameter {parameter.Name} has an integer bit count other than {UIntBitCount}, IntegerBitCount={parameter.Properties.IntegerBitCount}");

            return new DateTimeElementDefinition(contextIndex, groupIndex, parameter.Index, elementIndex, parameter.IsReadOnly);
        }
    }
}
