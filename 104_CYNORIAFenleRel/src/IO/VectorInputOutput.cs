/*
 * Saves double and complex vectors as text files and loads them from embedded resources with one
 * value per line. The indexed writers start with a "LENGTH=n" header and write one numbered line
 * per element. The legacy writers write bare fixed-point numbers with no header. Each loader
 * parses every line until end of stream into a list, then converts the resulting array to the
 * vector type. VectorInputOutput has its own ComplexTryParse with the same "real,imag" rule as the
 * one in ScalarInputOutput.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using System.Resources;

namespace CYNORIA.FenleRel.IO
{
    public static class VectorInputOutput
    {
        /// <summary>
        /// Same output location rule as the matrix writer: the Zenrovio folder under the user
        /// profile must already exist.
        /// </summary>
        static string BuildFileName(string name)
        {
            string[] path = { System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Zenrovio", name + ".txt" };
            return Path.Combine(path);
        }

        public static void WriteComplexVectorToFile(ComplexVector cv, string name)
        {
            using var sw = File.CreateText(BuildFileName(name));
            // The index follows the order in which the foreach enumeration yields elements,
            // starting at 0.
            var index = 0;
            sw.WriteLine($"LENGTH={cv.Length}");
            foreach (var point in cv)
            {
                sw.WriteLine("COMPLEX[{0}]={1}", index++, point);
            }
        }

        public static void LegacyWriteComplexVectorToFile(ComplexVector cv, string name)
        {
            using var sw = File.CreateText(BuildFileName(name));
            // Writes all real parts first and then all imaginary parts, 16 decimals each. For
            // [1+2i, 3+4i], the lines are 1.0…, 3.0…, 2.0…, 4.0…. A reader must split the file in
            // half to pair them.
            foreach (var point in cv)
            {
                sw.WriteLine($"{point.Real:F16}");
            }
            foreach (var point in cv)
            {
                sw.WriteLine($"{point.Imaginary:F16}");
            }
        }

        public static void WriteDoubleVectorToFile(DoubleVector dv, string name)
        {
            using var sw = File.CreateText(BuildFileName(name));
            var index = 0;
            sw.WriteLine($"LENGTH={dv.Length}");
            foreach (var point in dv)
            {
                sw.WriteLine("DOUBLE[{0}]={1}", index++, point);
            }
        }

        public static void LegacyWriteDoubleVectorToFile(DoubleVector dv, string name)
        {
            using var sw = File.CreateText(BuildFileName(name));
            foreach (var point in dv)
            {
                // Invariant culture, 16 fixed decimals and no header give the same
                // one-number-per-line shape that LoadDoubleVectorFromResource parses.
                sw.WriteLine(point.ToString("F16", CultureInfo.InvariantCulture));
            }
        }

        public static DoubleVector LoadDoubleVectorFromResource(string resource)
        {
            var list = new List<double>();
            // The block-scoped using closes the stream before the list is converted.
            using (var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resource))
            {
                if (stream == null)
                    throw new MissingManifestResourceException($"{resource} was not found.");

                using var sr = new StreamReader(stream);
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    // Any line that does not parse, including a blank line between values, throws.
                    // A final newline adds no extra line and does not fail.
                    if (!double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                        throw new FormatException($"{line} cannot be converted to a double value.");

                    list.Add(result);
                }
            }
            // An empty resource passes an empty array to the conversion instead of returning null
            // as the matrix and scalar loaders do.
            return (DoubleVector) list.ToArray();
        }

        public static ComplexVector LoadComplexVectorFromResource(string resource)
        {
            var list = new List<Complex>();
            using (var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resource))
            {
                if (stream == null)
                    throw new MissingManifestResourceException($"{resource} was not found.");

                using var sr = new StreamReader(stream);
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    // Each line must be a "real,imag" pair; a bare real number fails.
                    if (!ComplexTryParse(line, out var result))
                        throw new FormatException($"{line} cannot be converted to a double value.");

                    list.Add(result);
                }
            }
            return (ComplexVector) list.ToArray();
        }

        public static bool ComplexTryParse(string text, out Complex value)
        {
            // The method requires exactly one comma. For example, "2,-0.5" gives 2-0.5i.
            var words = text.Split(new[]{','});
            if (words.Length == 2
                && double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var real)
                && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var imag))
            {
                value = new Complex(real, imag);
                return true;
            }
            // On failure the out value is set to Complex.Zero so that it is always assigned.
            value = Complex.Zero;
            return false;
        }
    }
}
