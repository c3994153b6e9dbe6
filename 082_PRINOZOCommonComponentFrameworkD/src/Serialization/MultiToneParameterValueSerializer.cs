/*
 * Converts a MultiTone to and from one delimited string under the type key "multiTone". Serialize
 * and Deserialize must agree on four semicolon-separated fields in a fixed order, and the "-"
 * marker is what lets a null list survive the round trip.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Globalization;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Stores a <see cref="MultiTone"/> as "level;frequencyIndex;frequencies;envelopeIndexes" in the
    /// invariant culture, the lists separated by spaces, e.g. "60;1;500 1000;0 0". A null list is
    /// written as "-". No comma is used, so a list of multi-tones can hold them.
    /// </summary>
    public class MultiToneParameterValueSerializer : ParameterValueElementSerializerBase<MultiTone>
    {
        private const char Delimiter = ';';
        private const char ListDelimiter = ' ';
        private const string NullList = "-";

        protected override string TypeKey => "multiTone";

        protected override string Serialize(object value)
        {
            var multiTone = (MultiTone)value.ThrowIfNull(nameof(value));
            // Level and frequencies use the "R" round-trip format, so the doubles parse back to
            // the same values.
            return string.Join(Delimiter.ToString(),
                multiTone.Level.ToString("R", CultureInfo.InvariantCulture),
                multiTone.FrequencyIndex.ToString(CultureInfo.InvariantCulture),
                multiTone.Frequencies == null ? NullList : string.Join(ListDelimiter.ToString(), multiTone.Frequencies.Select(f => f.ToString("R", CultureInfo.InvariantCulture))),
                multiTone.EnvelopeIndexes == null ? NullList : string.Join(ListDelimiter.ToString(), multiTone.EnvelopeIndexes.Select(e => e.ToString(CultureInfo.InvariantCulture))));
        }

        public override object Deserialize(string valueAsString, string typeKey)
        {
            var tokens = valueAsString.ThrowIfNull(nameof(valueAsString)).Split(Delimiter);
            // There must be exactly four fields; for example, "60;1;500 1000" has three and throws
            // FormatException.
            if (tokens.Length != 4)
            {
                throw new FormatException($"A multi-tone is written as level{Delimiter}frequencyIndex{Delimiter}frequencies{Delimiter}envelopeIndexes: {valueAsString}");
            }

            var level = double.Parse(tokens[0], CultureInfo.InvariantCulture);
            var frequencyIndex = int.Parse(tokens[1], CultureInfo.InvariantCulture);
            // An empty field is not treated as null. RemoveEmptyEntries turns it into an empty
            // array, so "60;1;;0" gives no frequencies and envelope indexes [0]. Doubled spaces
            // are tolerated for the same reason.
            var frequencies = tokens[2] == NullList
                ? null
                : tokens[2].Split(new[] { ListDelimiter }, StringSplitOptions.RemoveEmptyEntries).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
            // A null envelope list selects the three-argument constructor, and only a present list
            // goes to the four-argument one.
            if (tokens[3] == NullList)
            {
                return new MultiTone(frequencies, level, frequencyIndex);
            }

            var envelopeIndexes = tokens[3].Split(new[] { ListDelimiter }, StringSplitOptions.RemoveEmptyEntries).Select(e => int.Parse(e, CultureInfo.InvariantCulture)).ToArray();
            return new MultiTone(frequencies, level, frequencyIndex, envelopeIndexes);
        }
    }
}
