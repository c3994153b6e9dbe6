/*
 * Chooses a ParameterType from a parameter's bit layout, its elements' ranges, masks and scale
 * factors, and how its translator maps an integer. The FirmwareParameter overload uses the
 * parameter's own translator, or builds one from its TranslatorData or name through
 * TranslatorLookup, and probes it with a test value; the BitIndexedParameter overload decides from
 * the bit counts alone.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System;
using System.Linq;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public static class ParameterTypeCalculator
    {
        public static ParameterType CalculateParameterType(FirmwareParameter parameter)
        {
            // Fraction bits, any element scaled by other than 1, or a translator that turns an
            // integer into a non-integer all make the value non-integral; only the translator name
            // then separates floating from fixed point.
            if (parameter.FractionalBits != 0
                || parameter.Elements.Any(element => element.ScaleFactor != 1)
                || IntegerWillTranslateToDouble(parameter))
            {
                return parameter.TranslatorName == "FloatingPoint"
                    ? ParameterType.FloatingPoint
                    : ParameterType.FixedPoint;
            }

            if (parameter.IntegerBits == 1)
            {
                return ParameterType.Bool;
            }

            // The largest element Max, converted to long, picks the integer width below.
            var maximumValue = Convert.ToInt64(parameter.Elements.Max(element => element.Max));
            if (maximumValue == byte.MaxValue)
            {
                // Byte needs every element to span exactly 0..255 with a mask of eight adjacent
                // bits; a top value of 255 alone falls through to Integer.
                if (parameter.Elements.All(element => element.Min == 0 && element.Max == 255 && element.Mask.MaskIs8Bits()))
                {
                    return ParameterType.Byte;
                }
            }

            if (maximumValue <= int.MaxValue)
            {
                return ParameterType.Integer;
            }

            // Example: a maximum of 4294967295 with no sign bits gives UnsignedInt; anything above
            // uint.MaxValue, or above int.MaxValue with sign bits, gives FixedPoint.
            return parameter.SignBits == 0 && maximumValue <= uint.MaxValue
                ? ParameterType.UnsignedInt
                : ParameterType.FixedPoint;
        }

        /// <summary>
        /// True when the mask is eight adjacent set bits at any position: trailing zeros are
        /// shifted off one at a time until the value is exactly 255. E.g. 0xFF00 reduces to 0xFF
        /// and passes, 0x1FF has its low bit set above 255 and fails, 0xFE00 shifts down to 0xFE
        /// and fails.
        /// </summary>
        private static bool MaskIs8Bits(this uint mask)
        {
            if (mask < byte.MaxValue)
            {
                return false;  // Less than 8 bits
            }

            if (mask == byte.MaxValue)
            {
                return true;  // Exactly 8 bits
            }

            // Now that we can assume that mask is >= 255, shifting right
            // will never result in zero while there are bits left.
            if ((mask & 1) == 1)
            {
                return false;  // Too many bits
            }

            return (mask >> 1).MaskIs8Bits();
        }

        private static bool IntegerWillTranslateToDouble(FirmwareParameter parameter)
        {
            // A translator already attached to the parameter wins over one built from its data or
            // name.
            var translator = parameter.Translator is not null
                ? parameter.Translator
                : GetTranslator(parameter);

            try
            {
                // Probes with the integer 3; NaN or a result with a fractional part, such as 1.5
                // where Ceiling of 0.5 is 1, means integers do not stay integers.
                var paramValue = translator.DspToParam(3);

                return double.IsNaN(paramValue) || Math.Ceiling(Math.Abs(paramValue % 1)) == 1;
            }
            catch
            {
                // A translator that cannot convert the probe counts as non-integral, so the
                // parameter becomes fixed or floating point.
                return true;
            }
        }

        private static ITranslator GetTranslator(FirmwareParameter parameter)
        {
            if (parameter.TranslatorData != null)
            {
                // extract a custom translator from the data stored on the parameter
                return TranslatorLookup.FromTranslatorData(parameter.TranslatorData);
            }

            // parameters without translator data are looked up by name
            return TranslatorLookup.FromName(parameter.TranslatorName);
        }

        /// <summary>
        /// Fraction bits give FixedPoint and any sign bits give Integer whatever the width;
        /// unsigned widths map by size, and 64 or more unsigned bits throw.
        /// </summary>
        public static ParameterType CalculateParameterType(BitIndexedParameter parameter)
        {
            if (parameter.FractionalBits != 0)
            {
                return ParameterType.FixedPoint;
            }

            if (parameter.SignBits == 0)
            {
                if (parameter.IntegerBits == 1)
                {
                    return ParameterType.Bool;
                }

                // An 8-bit field is Byte only when ElementCount is not 1; a single 8-bit element
                // becomes UnsignedInt.
                if (parameter.IntegerBits == 8 && parameter.ElementCount != 1)
                {
                    return ParameterType.Byte;
                }

                if (parameter.IntegerBits <= 32)
                {
                    return ParameterType.UnsignedInt;
                }

                if (parameter.IntegerBits < 64)
                {
                    return ParameterType.UnsignedLong;
                }

                throw new NotImplementedException();
            }

            return ParameterType.Integer;
        }
    }
}
