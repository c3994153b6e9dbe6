using System;
using System.Globalization;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Extensions.System;
using MidpointRounding = System.MidpointRounding;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Provides encoding and decoding services for a double-valued 
    /// firmware parameter backed by raw integer data. 
    /// </summary>
    public class DoubleElementDefinition : ElementDefinition<double>
    {
        #region Private Fields

        private readonly uint _mask;
        private readonly byte _signBit;
        private readonly byte _integerBits;
        private readonly byte _fractionalBits;

        #endregion

        #region Constructors

        /// <summary>
        /// Primary constructor for a DoubleElementDefinition for use when the definition
        /// will be stored in the constructing instance of this class.
        /// </summary>
        /// <param name="contextIndex">The multiset index of the parameter.</param>
        /// <param name="groupIndex">The group index of the parameter.</param>
        /// <param name="parameterIndex">The parameter index.</param>
        /// <param name="elementIndex">The element index. This parameter is zero-based.</param>
        /// <param name="minValue">The firmware's minimum value it is known to expect when decoding.</param>
        /// <param name="maxValue">The firmware's maximum value it is known to expect when decoding.</param>
        /// <param name="signBit">Indicates if the value is signed: 1 indicates yes, 0 indicates no.</param>
        /// <param name="integerBits">The number of integer bits making up the raw value.</param>
        /// <param name="fractionalBits">The number of fractional bits making up the raw value.</param>
        /// <param name="isReadOnly">A value indicating whether or not the parameter is read-only.</param>
        public DoubleElementDefinition(int contextIndex, int groupIndex, int parameterIndex, int elementIndex, double minValue, double maxValue, byte signBit, byte integerBits, byte fractionalBits, bool isReadOnly = false)
            : base(isReadOnly)
        {
            _signBit = signBit;
            MinValue = minValue;
            MaxValue = maxValue;
            _integerBits = integerBits;
            _fractionalBits = fractionalBits;
            // With sign 1, integer 7 and fractional 8, the total is 16 and the mask is 0x0000FFFF.
            // A total of 0 shifts by 32, which C# masks to a shift of 0, so the mask becomes all
            // ones.
            _mask = uint.MaxValue >> (32 - (signBit + integerBits + fractionalBits));
            DefinitionKey = new ElementKey((ushort)contextIndex, (ushort)groupIndex, (ushort)parameterIndex, elementIndex);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ElementKey DefinitionKey { get; }

        /// <inheritdoc />
        public override int BitCount => (_signBit + _integerBits + _fractionalBits);

        /// <inheritdoc />
        public override double MinValue { get; }

        /// <inheritdoc />
        public override double MaxValue { get; }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override double DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            // The buffer is read as a big-endian unsigned integer, matching the byte order
            // EncodeValue produces.
            var mcUInt = buffer.ToUIntBigEndian();

            var intermediate = 0.0;
            if (IsSigned(mcUInt))
            {
                // Sign-extends the stored width to 32 bits. With 7 integer and 8 fractional bits,
                // raw 0x8000 becomes 0xFFFF8000, which is -32768 as an int.
                mcUInt |= (uint.MaxValue << (_fractionalBits + _integerBits));
                intermediate = Convert.ToDouble(unchecked((int)mcUInt));
            }
            else
            {
                intermediate = Convert.ToDouble(mcUInt);
            }

            // Convert the mobile compliant int to a double by divide by pow(2,shift)
            intermediate /= 1 << _fractionalBits;

            // Decoded values outside MinValue..MaxValue are reported and then clamped, so the
            // caller always gets a value in range.
            return Clip(intermediate, outOfRange ?? DiscardOutOfRangeEvent, OutOfRangeOperation.Read);
        }

        /// <inheritdoc />
        public override byte[] EncodeValue(double value, OutOfRangeCallback outOfRange)
        {
            // Clip the wild value into acceptable min/max range values.
            value = Clip(value, outOfRange ?? DiscardOutOfRangeEvent, OutOfRangeOperation.Set);

            // The sign is taken after clipping, so it is the sign of the value that is actually
            // encoded.
            var isNegative = value < 0.0;
            // If given a negative value and there is a sign bit, work with its magnitude.
            // The two's complement is applied after the conversion below.
            if (isNegative && _signBit > 0)
            {
                // The magnitude is encoded first and then negated with two's complement. Both
                // steps must stay paired with the isNegative check below.
                value = -value;
            }

            // Shift the given value by fractional bits
            // This will multiply the value by the power of 2 based on the shiftValue. 
            // Like if a value of 3.03 is given with a fractional shift of 4, then it will 
            // become 48.48 after shifting.
            value *= 1 << _fractionalBits;

            // Round the value to the nearest whole number after shifting
            // and casting the double to an uint will no longer round the 
            // value instead it will just truncate the part of the value 
            // that was in the fractional part of the value.
            value = Math.Round(value, MidpointRounding.AwayFromZero);

            // After rounding, a value with 4 fractional bits such as 3.03 gives 48.48, rounded to
            // 48, which becomes the uint 48 here.
            var mobileCompliantValue = value.ToMobileCompliantUInt();

            // Pad 1s to the sign side in case the value is negative and sign bit is 1.
            // This will convert the intermediate value from type double to type uint
            // and pad 1s to the most significant digit.
            if (isNegative && _signBit > 0)
            {
                // Perform a two's complement on the value
                mobileCompliantValue = (~mobileCompliantValue) + 1;
            }

            // We need to mask the value before converting it to bytes otherwise
            // the data that was suppose to be part of the exponent part of the mda
            // bits would mangled with some of data in the firmware data. To protect
            // that data we perform a bit mask only include the value of the actual 
            // parameter and nothing else.
            mobileCompliantValue &= _mask;

            // BitConverter emits host byte order, so the array is reversed on little-endian hosts
            // to give big-endian output. The result is always 4 bytes, whatever the bit count.
            var bytesOfValue = BitConverter.GetBytes(mobileCompliantValue);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesOfValue);
            }

            return bytesOfValue;
        }

        /// <inheritdoc />
        public override double Cast(object obj) => Convert.ToDouble(obj, CultureInfo.InvariantCulture);

        /// <inheritdoc />
        public override object CastAsObject(object obj) => Cast(obj);

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as DoubleElementDefinition;
            return other != null
                   && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Multiplying every term by the same 397 and XOR-ing them does not separate the
            // fields. The hash only has to stay consistent with Equals, and it uses only the key
            // and the truncated min and max.
            unchecked
            {
                return DefinitionKey.ContextIndex * 397
                       ^ DefinitionKey.GroupIndex * 397
                       ^ DefinitionKey.ElementIndex * 397
                       ^ (int)MaxValue * 397
                       ^ (int)MinValue * 397
                       ^ DefinitionKey.ParameterIndex * 397;
            }
        }

        public bool Equals(DoubleElementDefinition other)
        {
            if (other == null)
            {
                return false;
            }

            // Min and max are compared approximately, while the bit layout must match exactly.
            return DefinitionKey == other.DefinitionKey
                 && _signBit == other._signBit
                 && _integerBits == other._integerBits
                 && _fractionalBits == other._fractionalBits
                 && MaxValue.ApproximatelyEquals(other.MaxValue)
                 && MinValue.ApproximatelyEquals(other.MinValue);
        }

        /// <see cref="object.Equals(object)" />
        public static bool operator ==(
            DoubleElementDefinition left,
            DoubleElementDefinition right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        /// <see cref="object.Equals(object)" />
        public static bool operator !=(
            DoubleElementDefinition a,
            DoubleElementDefinition b) => !(a == b);

        public static DoubleElementDefinition Create(ushort contextIndex, ushort groupIndex, ILogicalParameter parameter, int elementIndex)
        {
            // A null parameter is rejected before any property is read.
            var properties = parameter?.Properties ?? throw new ArgumentNullException(nameof(parameter));
            if (!properties.SignBitCount.HasValue ||
                !properties.IntegerBitCount.HasValue ||
                !properties.FractionalBitCount.HasValue)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The parameter {parameter.Name} is missing a required property. SignBitCount={properties.SignBitCount}, IntegerBitCount={properties.IntegerBitCount}, FractionalBitCount={properties.FractionalBitCount}."));
            }

            // FixedPoint is accepted as well, matching the factory, which maps both FixedPoint and
            // FloatingPoint here.
            if (parameter.DecodedType != ParameterType.FloatingPoint && parameter.DecodedType != ParameterType.FixedPoint)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The double parameter {parameter.Name} has an incorrect decoded type, DecodedType={parameter.DecodedType}"));
            }

            return new DoubleElementDefinition(contextIndex, groupIndex, parameter.Index, elementIndex, properties.Min, properties.Max, properties.SignBitCount.Value, properties.IntegerBitCount.Value, properties.FractionalBitCount.Value, parameter.IsReadOnly);
        }
        #endregion

        #region Private Methods

        private bool IsSigned(uint value)
        {
            // The sign bit sits just above the integer and fractional bits. Its position assumes
            // _signBit is 0 or 1.
            return (_signBit == 1) && ((value & (1 << (_integerBits + _fractionalBits))) > 0);
        }

        /// <summary>
        /// Values equal to MinValue or MaxValue are kept. The callback runs before clamping and may
        /// throw to abort the operation.
        /// </summary>
        private double Clip(double value, OutOfRangeCallback outOfRange, OutOfRangeOperation outOfRangeOperation)
        {
            if (value < MinValue)
            {
                outOfRange(this, outOfRangeOperation, value, MinValue, MaxValue);

                value = MinValue;
            }
            else if (value > MaxValue)
            {
                outOfRange(this, outOfRangeOperation, value, MinValue, MaxValue);

                value = MaxValue;
            }

            return value;
        }

        /// <summary>
        /// This function is used in cases when we receive value from the device we encounter a precision difference i.e 
        /// we receive the value which is not exactly what was set hence when we try to verify by (paramValue == gettedValue) it fails.
        /// </summary>
        /// <param name="d1">The first value to compare.</param>
        /// <param name="d2">The second value to compare.</param>
        public bool AreValuesEqualConsideringPrecision(double d1,double d2)
        {
            // Both values are scaled to raw units, so they match when they round to the same
            // stored integer. With 1 fractional bit, 2.8 and 2.76 both become 6.
            var applicableShift = _fractionalBits;
            d1 *= 1 << applicableShift;
            d1 = Math.Round(d1, MidpointRounding.AwayFromZero);

            d2 *= 1 << applicableShift;
            d2 = Math.Round(d2, MidpointRounding.AwayFromZero);

            //5.6 and 2.8 when converted to int (5.6 << 1) and (2.8 << 1) 
            //5.6&2.8 => d1 and d2 => (11, 5) the comparison between d1 & d2 fails.

            // So using the aproxEqual will help find the match between the two values.
            return (Math.Abs(d1 - d2) < 1e-06);
        }

        #endregion
    }
}
