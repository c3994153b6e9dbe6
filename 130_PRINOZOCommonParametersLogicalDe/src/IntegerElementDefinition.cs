namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.LogicalModel.Entity;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using System;
    using System.Globalization;
    using LogicalParameter = LogicalModel.Entity.ILogicalParameter;

    /// <summary>
    /// Documents an integer element in a Firmware Configuration Context.
    /// </summary>
    public class IntegerElementDefinition : ElementDefinition<int>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerElementDefinition" /> class.
        /// </summary>
        /// <param name="contextIndex">Index of the context.</param>
        /// <param name="groupIndex">Index of the group.</param>
        /// <param name="parameterIndex">Index of the parameter.</param>
        /// <param name="elementIndex">Index of the element.</param>
        /// <param name="bitCount">The bit count.</param>
        /// <param name="isSigned">if set to <c>true</c> [is signed].</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="hasImpliedNegative">The presence of implied negative in this integer.</param>
        /// <param name="isReadOnly">Whether the element is read only.</param>
        public IntegerElementDefinition(
            int contextIndex,
            int groupIndex,
            int parameterIndex,
            int elementIndex,
            byte bitCount,
            bool isSigned,
            int minValue,
            int maxValue,
            bool hasImpliedNegative = false,
            bool isReadOnly = false)
            : base(isReadOnly)
        {
            // BitCount is the packed width of the element. Decode and encode both shift by
            // BitCount - 1, so it must be at least 1 and at most 32.
            this.BitCount = bitCount;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.IsSigned = isSigned;
            this.HasImpliedNegative = hasImpliedNegative;
            // The indices are cast to ushort. Values above 65535 or below 0 wrap silently, so two
            // definitions could end up sharing a key.
            this.DefinitionKey = new ElementKey((ushort)contextIndex, (ushort)groupIndex, (ushort)parameterIndex, elementIndex);
        }

        /// <summary>
        /// Gets the definition key.
        /// </summary>
        /// <value>The definition key.</value>
        public override ElementKey DefinitionKey { get; }

        /// <summary>
        /// Gets the bit count.
        /// </summary>
        /// <value>The bit count.</value>
        public override int BitCount { get; }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        public override int MinValue { get; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        public override int MaxValue { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is signed.
        /// </summary>
        /// <value><c>true</c> if this instance is signed; otherwise, <c>false</c>.</value>
        public bool IsSigned { get; }

        /// <summary>
        /// Indicates whether there is implied negative in this integer
        /// </summary>
        /// <value><c>true</c> if is using implied negative value; otherwise, <c>false</c>.</value>
        public bool HasImpliedNegative { get; }

        /// <summary>
        /// Decodes the element value from a bit stream.
        /// </summary>
        /// <param name="buffer">The buffer to read from.</param>
        /// <param name="outOfRange">Indicates the range out if out of range error is detected.</param>
        /// <returns>The decoded value.</returns>
        public override int DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            // If integer true:
            // If a signed integer:
            // If negative, convert from 2's complement to the negative integer.
            // If value (or implied negative value) is out range, take the min or max values.
            // If an unsigned integer:
            // If value (or implied negative value) is out range, take the min or max values.
            // If integer false:
            // If value (or implied negative value) is out range, take the min or max values.
            uint value = buffer.ToUIntBigEndian();

            // Unsigned elements return before the sign handling runs. Only signed elements use the
            // mask and the low bits.
            uint negativeMask;
            int restOfValue;
            if (!this.IsSigned)
            {
                // An implied-negative element stores the magnitude and reads it back negated. A
                // stored 5 decodes to -5 before clipping, so MinValue must be negative to accept
                // it.
                var convertedValue = (int)(this.HasImpliedNegative ? 0 - value : value);
                return this.Clip(convertedValue, outOfRange, OutOfRangeOperation.Read);
            }

            // Bit position of the sign bit, expressed as a mask.
            negativeMask = 1u << (this.BitCount - 1);

            // Get all the bits below the sign bit.
            restOfValue = (int)value & ~(int)negativeMask;

            // Perform the 2's complement conversion, which gives the correct
            // negative value if this is a negative number.  (If this is
            // a positive number, it reproduces the same number we already had.)
            uint signBit = value >> (this.BitCount - 1);
            // This weights the sign bit by -2^(BitCount-1). With 4 bits, 0b1100 gives 1 * -8 + 4 =
            // -4, and 0b0100 gives 0 + 4 = 4.
            int originalSign = (int)(signBit) * (-1 * (int)negativeMask) + restOfValue;
            // The negation comes after the two's complement step, so the stored pattern is the
            // negated logical value.
            var result = this.HasImpliedNegative ? 0 - originalSign : originalSign;

            // Clipping applies to the final logical value, after the sign and implied-negative
            // steps. An out-of-range read raises the callback and then returns the nearer limit.
            return this.Clip(result, outOfRange, OutOfRangeOperation.Read);
        }

        /// <summary>
        /// Encodes the specified value according to this definition.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="outOfRange">Indicates the range out if out of range error is detected.</param>
        /// <returns>The encoded value.</returns>
        public override byte[] EncodeValue(int value, OutOfRangeCallback outOfRange)
        {
            // Clipping happens before the implied-negative flip, so MinValue and MaxValue always
            // bound the logical value and never the stored one.
            value = this.Clip(value, outOfRange, OutOfRangeOperation.Set);
            value = this.HasImpliedNegative ? 0 - value : value;

            // If this is a positive number or an unsigned number, convert it just to an unsigned number.
            var unsignedValue = (uint)value;

            // Only negative values need narrowing. A non-negative value is stored as is, and
            // nothing here checks that it fits in BitCount bits.
            if (value < 0)
            {
                // ResultValue is a negative 32bit integer.
                //
                // For example, -4 bit value
                //
                // BinaryValue = -4 ===> 0b11111111_11111111_11111111_11111100
                //

                // negativeMask is the sign siting, which is the 4rd bit position in example.
                uint negativeMask = (uint)1 << this.BitCount - 1;

                // Here is how we convert a negative number to Two's Complement number.
                // Suppose the current value is -4 = 0b11111111_11111111_11111111_11111100(32bit).
                // 1. Clear the sign bit value: ResultValue & ~negativeMask = 0b11111111_11111111_11111111_11111000
                // 2. Two's Complement by minus one:
                //      ResultValue = ResultValue - negativeMask = 0b11111111_11111111_11111111_11111000 - 0b00000000_00000000_10000000_000000000
                //                  = 0b11111111_11111111_11111111_11110100 ===> 0xFFFFFFF4

                unsignedValue = (unsignedValue & ~negativeMask) - (unsignedValue & negativeMask);

                // Clear the redundant high bits.
                // For example, ResultValue = BinaryValue(-4) = 0xFFFFFFF4 = 0b11111111_11111111_11111111_11110100
                // We only have four bits for the element, so we just need 0b0100 to present the value.
                // ResultValue after clear = 0xFFFFFFF4 & (11111 << (32 - 4)) = 0b00000000_00000000_00000000_00000100
                unsignedValue = this.ClearUnusedBits(unsignedValue);
            }

            // BitConverter writes in host order. The reversal below makes the 4 bytes big-endian,
            // which the codec relies on when it calls ToUIntBigEndian.
            var bytes = BitConverter.GetBytes(unsignedValue);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            // The result is always 4 bytes, whatever BitCount is. The codec takes the value from
            // the low BitCount bits.
            return bytes;
        }

        // Clear the unnecessary high bits.
        // For example, t=0xFFF0 = 0b11111111_11110000, bitCount=4. We only have 4 bits for this element,
        // and only need 0b0000 bit for the value. After this function, the result will return as 0000.
        // The a = 0x000F = 0b0000_0000_0000_1111 bit,
        // and t & a = b11111111_11110000 & 0b0000_0000_0000_1111 = 0000.
        private uint ClearUnusedBits(uint input)
        {
            // A shift count of 32 on a uint is taken mod 32, so 1u << 32 would be 1 and the mask
            // 0. Returning early avoids that.
            if (this.BitCount == 32u)
            {
                return input;
            }

            // With BitCount = 4 the mask is (1 << 4) - 1 = 0x0F, and 0xFFFFFFF4 & 0x0F = 0x4.
            uint mask = 1u << this.BitCount;
            mask -= 1u;

            return input & mask;
        }

        /// <summary>
        /// Casts the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>The value converted to the specified type.</returns>
        public override int Cast(object obj)
        {
            // The conversion uses the invariant culture so a string value parses the same on every
            // machine. Values outside the int range throw OverflowException.
            return Convert.ToInt32(obj, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Casts the specified value as object.
        /// </summary>
        /// <param name="obj">The value.</param>
        /// <returns>The value converted to the specified type.</returns>
        public override object CastAsObject(object obj)
        {
            return this.Cast(obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A reference match short-circuits here. For any other IntegerElementDefinition,
            // equality comes down to DefinitionKey only.
            if ((object)this == obj)
            {
                return true;
            }

            var other = obj as IntegerElementDefinition;
            // This goes through operator ==, which calls the typed Equals, so bit widths and
            // limits are not compared.
            return other != null && this == other;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // The hash uses DefinitionKey alone, which matches the equality rule. Definitions that
            // differ only in limits hash and compare as equal.
            return this.DefinitionKey.GetHashCode();
        }

        /// <summary>
        /// Equalses the other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><c>true</c> if two instances are equal</returns>
        public bool Equals(IntegerElementDefinition other)
        {
            if ((object)other == null)
            {
                return false;
            }

            // Only the key is compared. Two definitions of the same element with different widths
            // or ranges count as equal.
            return this.DefinitionKey == other.DefinitionKey;
        }

        /// <summary>
        /// Implements the == operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns><c>true</c> if two instances are equal</returns>
        public static bool operator ==(IntegerElementDefinition left, IntegerElementDefinition right)
        {
            // check for null on left side, if null, return true only if right is also null
            return (object)left == null ? (object)right == null : left.Equals(right);
        }

        /// <summary>
        /// Implements the != (not equal) operator.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(IntegerElementDefinition a, IntegerElementDefinition b)
        {
            // Negating == keeps the null handling in one place.
            return !(a == b);
        }

        /// <summary>
        /// Create an element definition (Integer Signed or Unsigned).
        /// </summary>
        /// <param name="contextIndex">Index of the context.</param>
        /// <param name="groupIndex">Index of the group.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="elementIndex">Index of the element.</param>
        /// <returns>IntegerElementDefinition.</returns>
        /// <exception cref="ArgumentNullException">null if parameter</exception>
        /// <exception cref="InvalidOperationException">
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">IntegerBitCount;IntegerBitCount + SignBitCount</exception>
        public static IntegerElementDefinition Create(ushort contextIndex, ushort groupIndex, LogicalParameter parameter, int elementIndex)
        {
            // Properties is read only after the null check, and a null parameter throws
            // ArgumentNullException.
            var properties = parameter?.Properties ?? throw new ArgumentNullException(nameof(parameter));

            // Any SignBitCount other than 1, including 0, null or 2, is treated as unsigned. The
            // null case is rejected just below.
            var is_signed = properties.SignBitCount == 1;

            if (properties.SignBitCount == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The parameter {parameter.Name} is missing a SignBitCount."));
            }

            if (parameter.Properties.IntegerBitCount == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The parameter {parameter.Name} is missing an IntegerBitCount."));
            }

            // The type check comes after the two bit-count checks, so a parameter missing a count
            // reports that problem rather than the type.
            if (parameter.DecodedType != ParameterType.Integer)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The integer parameter {parameter.Name} has an incorrect DecodedType={parameter.DecodedType}"));
            }

            // 31 integer bits plus one sign bit is the widest that fits the 32-bit encoding.
            if (parameter.Properties.IntegerBitCount > 31)
            {
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"The integer parameter {parameter.Name} has IntegerBitCount={parameter.Properties.IntegerBitCount} > 31."));
            }

            if (parameter.Properties.SignBitCount + parameter.Properties.IntegerBitCount > 32)
            {
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"The integer parameter {parameter.Name} has IntegerBitCount={parameter.Properties.IntegerBitCount} + SignBitCount={parameter.Properties.SignBitCount} > 32"));
            }

            // The bit count comes from SizeInBits, not from IntegerBitCount plus SignBitCount. The
            // byte cast wraps above 255, and Min and Max are truncated to int.
            var def = new IntegerElementDefinition(
                contextIndex,
                groupIndex,
                parameter.Index,
                elementIndex,
                (byte)properties.SizeInBits,
                is_signed,
                (int)properties.Min,
                (int)properties.Max,
                isReadOnly: parameter.IsReadOnly);

            return def;
        }

        /// <summary>
        /// The callback is invoked before the value is replaced, so it sees the original value
        /// together with both limits. The callback must not be null.
        /// </summary>
        private int Clip(int value, OutOfRangeCallback outOfRange, OutOfRangeOperation outOfRangeOperation)
        {
            if (value < this.MinValue)
            {
                outOfRange(this, outOfRangeOperation, value, this.MinValue, this.MaxValue);
                value = this.MinValue;
            }
            else if (value > this.MaxValue)
            {
                outOfRange(this, outOfRangeOperation, value, this.MinValue, this.MaxValue);
                value = this.MaxValue;
            }

            return value;
        }
    }
}
