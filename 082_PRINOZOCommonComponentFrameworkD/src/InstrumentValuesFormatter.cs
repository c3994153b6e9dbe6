/*
 * Writes the entries of an InstrumentValues, sorted by parameter name, either as readable text or
 * as CSV rows. Output picks the format from the target file name. It then sends each value to one
 * ISandboxOutput method chosen by the value's runtime type, and the two implementations differ
 * only in how they lay out each case. DisplayParameterValues writes to files or to the console,
 * and FormatInstrumentValues returns the text form as a string, which InstrumentValues.ToString
 * uses.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

// ReSharper disable once CheckNamespace (maintains back compat)
namespace PRINOZO.Common.ComponentFramework.Data
{
    public static class InstrumentValuesFormatter
    {
        /// <summary>
        /// A null path writes to Console.Out without disposing it; otherwise a StreamWriter creates
        /// or overwrites the file and is disposed after writeFn returns.
        /// </summary>
        static void OnTextStream(string outputFile, Action<TextWriter> writeFn)
        {
            if (null != outputFile)
                using (var w = new StreamWriter(outputFile))
                    writeFn(w);
            else
                writeFn(Console.Out);
        }
        
        /// <summary>
        /// Strategy for one output format. Output calls SetKey before the value method for each
        /// entry, and the value method reads the key saved there.
        /// </summary>
        interface ISandboxOutput
        {
            bool SetKey(object key);
            void BeforeOutput(TextWriter writer);
            void OutputByteArray(TextWriter writer, byte[] bytes);
            void OutputIEnumerableThatIsNotAString(TextWriter writer, IEnumerable values);
            void AcousticValuePair(TextWriter writer, IAcousticValuePair acousticValuePair);
            void OutputSomethingElse(TextWriter writer, object value);
        }

        class TextOutput : ISandboxOutput
        {
            /// <summary>
            /// Key of the entry being written; SetKey sets it and the output methods read it.
            /// </summary>
            object m_key;
            public bool SetKey(object key)
            {
                m_key = key;
                // Text output accepts a key of any type.
                return true;
            }
            public void BeforeOutput(TextWriter writer)
            {
            }
            public void OutputByteArray(TextWriter writer, byte[] bytes)
            {
                // Example: a three-byte array under key K prints as "K: byte[3] " followed by the
                // text that ToHexString produces with a space separator.
                writer.WriteLine("{0}: byte[{1}] {2}", m_key, bytes.Length, bytes.ToHexString(" "));
            }
            public void OutputIEnumerableThatIsNotAString(TextWriter writer, IEnumerable values)
            {
                writer.WriteLine("{0}: ", m_key);
                int index = 0;
                foreach (var item in values)
                {
                    // Each item goes on its own tab-indented line, numbered from zero.
                    writer.WriteLine("\t[{0}]: {1}", index++, item);
                }
            }
            public void OutputSomethingElse(TextWriter writer, object value)
            {
                writer.WriteLine("{0}: {1}", m_key, value);
            }
            public void AcousticValuePair(TextWriter writer, IAcousticValuePair acousticValuePair)
            {
                writer.WriteLine("{0}: ", m_key);
                if (acousticValuePair.AcousticValue is IEnumerable)
                {
                    var aEnumerator = (acousticValuePair.AcousticValue as IEnumerable).GetEnumerator();
                    var dEnumerator = (acousticValuePair.DigitalValue as IEnumerable).GetEnumerator();
                    // Walks both sequences in step and stops at the end of the shorter one, so
                    // extra digital or acoustic items are not printed.
                    while (aEnumerator.MoveNext())
                    {
                        if (!dEnumerator.MoveNext())
                            break;
                        writer.WriteLine("\tD: {0}  A: {1}", dEnumerator.Current, aEnumerator.Current);
                    }
                }
                else
                {
                    // A scalar pair prints as a single line with the digital value first, then the
                    // acoustic value.
                    writer.WriteLine("\tD: {0}  A: {1}", acousticValuePair.DigitalValue, acousticValuePair.AcousticValue);
                }
            }
        }

        // NOTE: this implementation makes assumptions about the key being a ParameterIdentifier
        class CSVOutput : ISandboxOutput
        {
            ParameterIdentifier m_key;
            public bool SetKey(object key)
            {
                // Entries whose key is not a ParameterIdentifier are rejected, so Output skips
                // them and writes no row.
                bool rv = key is ParameterIdentifier;
                if (rv)
                    m_key = (ParameterIdentifier)key;
                return rv;
            }
            static string Stringify(object value)
            {
                // Example: true becomes 1, 2.5 becomes 2.5 with a dot in any culture, and NaN, any
                // string and null all become empty; DateTimeOffset becomes its tick count and Tone
                // becomes its Level.
                if (value is DateTimeOffset)
                    return ((DateTimeOffset)value).Ticks.ToString(CultureInfo.InvariantCulture);
                if (value is bool)
                    return ((bool)value) ? "1" : "0";
                if (value is Tone)
                    return (value as Tone).Level.ToString(CultureInfo.InvariantCulture);
                if ((value is string) || (value is double && double.IsNaN((double)value)))
                    return string.Empty;
                return (value as IFormattable)?.ToString(null, CultureInfo.InvariantCulture) ?? (value?.ToString()) ?? string.Empty;
            }
            void OutputLine(TextWriter writer, int index, object digitalValue = null, object acousticValue = null)
            {
                // Row layout is preset, name, index, digital, acoustic. Example: Preset 2, Name
                // Gain and scalar 5.0 give "2,Gain,0,5,"; without a Preset the first column is
                // empty.
                string num = m_key.Preset.HasValue ? m_key.Preset.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                string dv = Stringify(digitalValue);
                string av = Stringify(acousticValue);
                writer.WriteLine("{0},{1},{2},{3},{4}",
                    num,
                    m_key.Name,
                    index,
                    dv,
                    av
                );
            }
            public void BeforeOutput(TextWriter writer)
            {

            }
            /// <summary>
            /// Byte arrays produce no row in CSV output.
            /// </summary>
            public void OutputByteArray(TextWriter writer, byte[] bytes)
            {
                // Let's not support this for now
            }
            public void OutputIEnumerableThatIsNotAString(TextWriter writer, IEnumerable values)
            {
                int index = 0;
                foreach (var item in values)
                {
                    // One row per item, with the item in the digital column and the acoustic
                    // column left empty.
                    OutputLine(writer, index++, item);
                }
            }
            public void OutputSomethingElse(TextWriter writer, object value)
            {
                OutputLine(writer, 0, value);
            }
            public void AcousticValuePair(TextWriter writer, IAcousticValuePair acousticValuePair)
            {
                if (acousticValuePair.AcousticValue is IEnumerable)
                {
                    var dEnumerator = (acousticValuePair.DigitalValue as IEnumerable).GetEnumerator();
                    var aEnumerator = (acousticValuePair.AcousticValue as IEnumerable).GetEnumerator();
                    int index = 0;
                    while (aEnumerator.MoveNext())
                    {
                        if (!dEnumerator.MoveNext())
                        {
                            break;
                        }
                        OutputLine(writer, index++, dEnumerator.Current, aEnumerator.Current);
                    }

                }
                else
                {
                    // A scalar pair gives a single row at index 0.
                    OutputLine(writer, 0, acousticValuePair.DigitalValue, acousticValuePair.AcousticValue);
                }
            }
        }

        /// <summary>
        /// The format depends on outputFile alone: a name ending in .csv, in any letter case, gives
        /// CSV, and anything else, including null, gives text.
        /// </summary>
        static void Output(InstrumentValues values, string outputFile, TextWriter writer)
        {
            ISandboxOutput instance;
            if ((null != outputFile) && (outputFile.EndsWith(".csv", StringComparison.OrdinalIgnoreCase)))
            {
                instance = new CSVOutput();
            }
            else
            {
                instance = new TextOutput();
            }
            // Both implementations do nothing here; this runs once before any entry is written.
            instance.BeforeOutput(writer);
            // Sorted by Key.Name. OrderBy is stable, so entries with equal names keep the
            // dictionary's enumeration order.
            foreach (var kvp in values.OrderBy(pi => pi.Key.Name))
            {
                if (instance.SetKey(kvp.Key))
                {
                    // byte[] is tested before IEnumerable, because arrays are enumerable and would
                    // otherwise be listed item by item. IEnumerable is tested before
                    // IAcousticValuePair, so a value that is both goes to the enumerable branch.
                    if (kvp.Value is byte[])
                    {
                        instance.OutputByteArray(writer, (byte[])kvp.Value);
                    }
                    else if ((kvp.Value is IEnumerable) && !(kvp.Value is string))
                    {
                        instance.OutputIEnumerableThatIsNotAString(writer, (IEnumerable)kvp.Value);
                    }
                    else if (kvp.Value is IAcousticValuePair)
                    {
                        instance.AcousticValuePair(writer, kvp.Value as IAcousticValuePair);
                    }
                    else
                    {
                        instance.OutputSomethingElse(writer, kvp.Value);
                    }
                }
            }
        }

        public static void DisplayParameterValues(InstrumentValues values, params string[] outputFiles)
        {
            // With no file given, a single null entry sends the output to the console.
            if (outputFiles.Length == 0)
                outputFiles = new string[1];
            // Each file gets its own writer and its own ISandboxOutput inside Output, so parallel
            // iterations share no output state and only read the same values at once.
            Parallel.ForEach(outputFiles, outputFile =>
            {
                OnTextStream(outputFile, writer => Output(values, outputFile, writer));
            });
        }
        public static void DisplayParameterValues(InstrumentValues values, TextWriter writer)
        {
            // Always uses the text format, because no file name is passed.
            Output(values, null, writer);
        }
        public static string FormatInstrumentValues(InstrumentValues values)
        {
            // The invariant-culture StringWriter makes numbers and dates written through the
            // format strings come out the same on every machine.
            using (var sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                Output(values, null, sw);
                return sw.ToString();
            }
        }
    }
}
