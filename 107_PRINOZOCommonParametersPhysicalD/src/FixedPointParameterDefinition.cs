using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>Parameter definition class for fixed point parameters.
    /// This class is used to define parameters which have a fixed point data representation
    /// and a straight-forward numeric representation. The most common parameter using this class
    /// has no translator and a divisor (the <c>scaleFactor</c> argument to the constructor) of 1.</summary>
    /// <property name="HasQuantumValue">Returns true if the <c>translator</c> has a <c>IsLinear</c> equal to true.</property>
    public class FixedPointParameterDefinition : DoubleParameterDefinition
    {
        private readonly uint _mask;
        private readonly double _scaleFactor;
        private readonly ITranslator _translator;

        /// <summary>Allocates a new instance of the <see cref="FixedPointParameterDefinition"/>.</summary>
        /// <param name="byteOffset">The start address of the value relative to the memory this parameter acts on
        /// </param>
        /// <param name="minValue">The minimum value allowed for this parameter
        /// </param>
        /// <param name="maxValue">The maximum value allowed for this parameter
        /// </param>
        /// <param name="integerBits">The number of integer bits in the data representation of this parameter
        /// </param>
        /// <param name="fractionalBits">The number of fractional bits in the data representation of this parameter. In
        ///   Black Book, a value of 23 is used. In some cases, only values of 7, 15, or 31 are permitted.
        /// </param>
        /// <param name="signed">true if the value of this parameter is signed
        /// </param>
        /// <param name="translator">
        ///   The translator which will be applied when translating the data representation of
        ///   the value of this parameter to a value in engineering units. If null, an
        ///   <see cref="PRINOZO.Common.Parameters.MemoryModel.Translator.IdentityTranslator"/> will be used.
        /// </param>
        /// <param name="scaleFactor">
        ///   This is the number the fixed point value is divided by before a translator is applied.
        ///   This is often confused with the <c>parameter.goal.location</c> attribute
        ///   that is present on most parameter definitions. This is a mistake because
        ///   <c>parameter.goal.location</c> only indicates that the resource is available in PRAM or DRAM
        ///   and that it may be generated on the fly from another data source.
        /// </param>
        /// <param name="defaultValue">The default value for this parameter after power-up
        /// </param>
        /// <param name="wordByteSize">
        ///   The size of the smallest addressable unit of memory that the firmware can
        ///   perform load or store operations on in bytes. On all current systems,
        ///   this is equal to the maximum size that containers defined in C/C++
        ///   can represent. For example, if an int is represented in 4 bytes, then
        ///   a value of 4 should be passed here.
        /// </param>
        /// <param name="mask">
        ///   The mask which indicates which bits within the word (the natural addressable
        ///   unit of memory in system) where this value is stored. If the value
        ///   is not stored at a specific address, it is recommended to pass 4 which
        ///   is the size of the symbol <c>hiZ</c> that is used in Black Book as the hiZ
        ///   value for most all resources.
        /// </param>
        /// <param name="reverseEndianness">true if byte reversal needs to be applied before masking
        /// </param>
        /// <param name="isReadOnly">true if this value cannot be changed. This provides the compiler with
        ///   an expectation the value will not change and may be inlined when accessed.
        /// </param>
        public FixedPointParameterDefinition(
            int byteOffset,
            double minValue,
            double maxValue,
            byte integerBits,
            byte fractionalBits,
            bool signed = true,
            ITranslator translator = null,
            double scaleFactor = 1.0D,
            double defaultValue = default(double),
            int wordByteSize = sizeof(uint),
            uint mask = uint.MaxValue,
            bool reverseEndianness = false,
            bool isReadOnly = false)
            : base(byteOffset, minValue, maxValue,
                  integerBits, fractionalBits, signed, defaultValue, wordByteSize, mask,
                  reverseEndianness, isReadOnly)
        {
            _mask = mask;
            _scaleFactor = scaleFactor;
            _translator = translator ?? MemoryModel.Translator.IdentityTranslator.Common;
        }

        /// <summary>Returns true if the instance's translator has a <c>IsLinear</c> equal to true.</summary>
        public override bool HasQuantumValue => _translator.IsLinear;


        /// <summary>Decodes the raw value to the engineering unit value.</summary>
        /// <param name="value">The raw value.</param>
        /// <param name="isShiftedWithinWord">Indicates if the value is shifted within the word. This should
        ///   be false except in special cases, namely for internal use only by another
        ///   <see cref="ParameterDefinition"/> implementation.</param>
        /// <returns>The engineering unit value.</returns>
        protected override double DecodeRawValue(uint value, bool isShiftedWithinWord)
        {
            // Raw values arrive already aligned to bit zero unless the caller says otherwise; only
            // the quantize path passes true, after encoding with the shift applied.
            if (isShiftedWithinWord)
            {
                value >>= BitShiftWithinWord;
            }

            // See https://stackoverflow.com/a/10743574 for an explanation of
            // why this works
            var base2 = 1 << IntegerBits + FractionalBits;
            // The sign bit tested here sits at position IntegerBits + FractionalBits. A translator
            // with ImpliedNegative forces sign extension even when the parameter is unsigned.
            if (_translator.ImpliedNegative || (Signed && (value & base2.ToMobileCompliantUInt()) != 0))
            {
                // This fills every bit above the field with ones, so the cast to int below yields
                // the negative two's complement value. For example, with 3 integer bits and 4
                // fractional bits, raw 0x80 becomes 0xFFFFFF80, which is -128.
                value |= uint.MaxValue << (FractionalBits + IntegerBits);
            }

            // The cast to int comes before the conversion so that sign-extended values decode as
            // negative rather than as large unsigned numbers.
            double ret = Convert.ToDouble((int) value);
            // Dividing by 2^FractionalBits turns the integer back into a fraction. With 4
            // fractional bits, raw -128 gives -8.0.
            ret /= (uint) (1 << FractionalBits);
            // The scale factor is removed before the translator runs. EncodeToRawValue applies
            // these steps in reverse order.
            ret /= _scaleFactor;
            ret = _translator.DspToParam(ret);

            return ret;
        }

        /// <summary>Encodes an engineering unit value to the raw value.</summary>
        /// <param name="value">The engineering unit value.</param>
        /// <param name="applyMask"></param>
        /// <returns>The raw value.</returns>
        protected override uint EncodeToRawValue(double value, bool applyMask)
        {
            // The translator runs first, and scaling happens afterwards. This is the mirror image
            // of DecodeRawValue.
            double ret = _translator.ParamToDsp(value);
            if (_translator.ImpliedNegative && ret > 0)
            {
                ret = -ret;
            }

            // The sign is recorded before the magnitude is taken. For a signed field, only the
            // magnitude is scaled and rounded, and the two's complement negation is applied at the
            // end.
            bool sign = ret < 0;
            if (ret < 0 && Signed)
            {
                ret = -ret;
            }

            ret *= _scaleFactor;
            ret *= (uint) (1 << FractionalBits);
            // Rounding goes away from zero on the magnitude, so positive and negative inputs round
            // symmetrically. For example, 2.5 LSB becomes 3 and -2.5 LSB becomes -3.
            ret = Math.Round(ret, MidpointRounding.AwayFromZero);
            // This shifts the value into its bit position within the word, which is the same shift
            // DecodeRawValue undoes when isShiftedWithinWord is true.
            ret *= (uint) (1 << BitShiftWithinWord);

            var res = ret.ToMobileCompliantUInt();
            if (sign && Signed)
            {
                // This is the two's complement negation (~x + 1). For example, a magnitude of 3
                // becomes 0xFFFFFFFD. unchecked keeps it from throwing in a checked build.
                res = unchecked(~res + 1);
            }

            // support for DIB parameters, will not be hit by all others
            if (applyMask)
            {
                // Masking clears the sign-extension bits that lie outside the field. Without it,
                // negative values would spill into neighbouring bits of the word.
                res &= _mask;
            }

            return res;
        }
    }
}
