using System;
using System.Globalization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>Parameter definition class which is used to define values in floating point representation.
    /// The class does not apply a translator because no translation should be necessary for engineering values.
    /// These values are to be stored "as is" in engineering unit values.</summary>
	public class FloatingPointParameterDefinition : DoubleParameterDefinition
	{
        /// <summary>Allocates a new instance of the <see cref="FloatingPointParameterDefinition"/> class.</summary>
        /// <param name="byteOffset">The start address of the value relative to the memory this parameter acts on
        /// </param>
        /// <param name="minValue">The minimum value allowed for this parameter
        /// </param>
        /// <param name="maxValue">The maximum value allowed for this parameter
        /// </param>
        /// <param name="integerBits">The number of integer bits in the data representation of this parameter
        /// </param>
        /// <param name="fractionalBits">The number of fractional bits in the data representation of this parameter.
        /// </param>
        /// <param name="defaultValue">The default value for this parameter after power-up
        /// </param>
        /// <param name="reverseEndianness">true if the endianness of the data element needs to be reversed
        /// </param>
        /// <param name="isReadOnly">true if this value cannot be changed. This provides the compiler with
        /// an expectation the value will not change and may be inlined when accessed.
        /// </param>
        public FloatingPointParameterDefinition(
            int byteOffset,
            double minValue,
            double maxValue,
            byte integerBits,
            byte fractionalBits,
            double defaultValue = default(double),
            bool reverseEndianness = false,
            bool isReadOnly = false)
            : base(byteOffset, minValue, maxValue,
                  integerBits, fractionalBits, true,
                  defaultValue, 4, uint.MaxValue,
                  reverseEndianness, isReadOnly)
        {
        }

        /// <summary>
        /// A float has no fixed least-significant step, so no quantum value is reported.
        /// </summary>
        public override bool HasQuantumValue => false;

        protected override double DecodeRawValue(uint value, bool isShiftedWithinWord)
        {
            // This reinterprets the 32 bits as an IEEE single without any numeric conversion.
            // Masking and shifting are not applied to floats.
            return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
        }


        protected override uint EncodeToRawValue(double value, bool applyMask)
        {
            // The value is narrowed to a single, which loses precision beyond about 7 significant
            // digits, and then its bit pattern is returned as a uint.
            return BitConverter.ToUInt32(BitConverter.GetBytes(
                (float) Convert.ChangeType(value, typeof(float), CultureInfo.InvariantCulture)), 0);
        }
    }
}
