/*
 * Reads one scalar value (double, int, uint or complex) from the first line of an embedded
 * resource in the calling assembly. Any later lines are ignored. Each loader throws
 * MissingManifestResourceException when the resource is absent, throws FormatException when the
 * line does not parse, and returns null for an empty resource. The parsed primitive becomes the
 * scalar wrapper through implicit conversion. ComplexTryParse supplies the "real,imag" parsing the
 * complex loader relies on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using System.Resources;

namespace CYNORIA.FenleRel.IO
{
    public static class ScalarInputOutput
    {
        public static DoubleScalar LoadDoubleScalarFromResource(string resource)
        {
            using var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resource);
            if (stream == null)
                throw new MissingManifestResourceException($"{resource} was not found.");

            using var sr = new StreamReader(stream);
            if (!sr.EndOfStream)
            {
                var line = sr.ReadLine();
                // NumberStyles.Float accepts surrounding whitespace, a leading sign, a decimal
                // point and an exponent, as in "1.5e-3". Thousands separators are rejected.
                if (!double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                    throw new FormatException($"{line} cannot be converted to a double value.");

                // let implicit character conversion deal with it
                return result;
            }
            return null;
        }

        public static IntegerScalar LoadIntegerScalarFromResource(string resource)
        {
            using var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resource);
            if (stream == null)
                throw new MissingManifestResourceException($"{resource} was not found.");

            using var sr = new StreamReader(stream);
            if (!sr.EndOfStream)
            {
                var line = sr.ReadLine();
                // NumberStyles.Integer allows only whitespace and a leading sign, so "3.0" fails
                // and throws.
                if (!int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                    throw new FormatException($"{line} cannot be converted to a int value.");

                // let implicit character conversion deal with it
                return result;
            }
            return null;
        }

        public static UnsignedIntegerScalar LoadUnsignedIntegerValueFromResource(string resource)
        {
            using var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resource);
            if (stream == null)
                throw new MissingManifestResourceException($"{resource} was not found.");

            using var sr = new StreamReader(stream);
            if (!sr.EndOfStream)
            {
                var line = sr.ReadLine();
                // A negative nonzero value or one above uint.MaxValue makes TryParse return false,
                // which leads to the FormatException.
                if (!uint.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                    throw new FormatException($"{line} cannot be converted to a int value.");

                // let implicit character conversion deal with it
                return result;
            }
            return null;
        }

        public static ComplexScalar LoadComplexScalarFromResource(string resource)
        {
            using var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resource);
            if (stream == null)
                throw new MissingManifestResourceException($"{resource} was not found.");

            using var sr = new StreamReader(stream);
            if (!sr.EndOfStream)
            {
                var line = sr.ReadLine();
                // The line must hold exactly "real,imag", for example "0.5,-1".
                if (!ComplexTryParse(line, out var result))
                    throw new FormatException($"{line} cannot be converted to a double value.");

                // let implicit character conversion deal with it
                return result;
            }
            return null;
        }

        public static bool ComplexTryParse(string text, out Complex value)
        {
            // Splitting on the comma requires exactly one comma. "1.5,-2" gives 1.5-2i, while
            // "1.5" and "1,2,3" both fail. A comma therefore cannot appear inside either number.
            var words = text.Split(new[] { ',' });
            if (words.Length == 2
                && double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var real)
                && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var imag))
            {
                value = new Complex(real, imag);
                return true;
            }
            // On failure the out value is set to zero because the out parameter must be assigned
            // before returning.
            value = Complex.Zero;
            return false;
        }
    }
}
