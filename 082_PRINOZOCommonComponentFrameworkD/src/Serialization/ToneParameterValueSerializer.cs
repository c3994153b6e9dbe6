/*
 * Converts a Tone to and from "frequency;level" under the type key "tone". The frequency is
 * written as an integer and the level in round-trip "R" format.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Globalization;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Stores a <see cref="Tone"/> as "frequency;level" in the invariant culture, e.g. "1000;40.5".
    /// </summary>
    public class ToneParameterValueSerializer : ParameterValueElementSerializerBase<Tone>
    {
        private const char Delimiter = ';';

        protected override string TypeKey => "tone";

        protected override string Serialize(object value)
        {
            var tone = (Tone)value.ThrowIfNull(nameof(value));
            // Argument 0 is the delimiter, so the format places frequency, then ';', then level;
            // frequency 1000 and level 40.5 give "1000;40.5".
            return string.Format(CultureInfo.InvariantCulture, "{1}{0}{2:R}", Delimiter, tone.Frequency, tone.Level);
        }

        public override object Deserialize(string valueAsString, string typeKey)
        {
            var tokens = valueAsString.ThrowIfNull(nameof(valueAsString)).Split(Delimiter);
            // Exactly one ';' is allowed. int.Parse rejects a frequency with a fractional part,
            // such as "1000.5;40".
            if (tokens.Length != 2)
            {
                throw new FormatException($"A tone is written as frequency{Delimiter}level: {valueAsString}");
            }

            return new Tone(int.Parse(tokens[0], CultureInfo.InvariantCulture), double.Parse(tokens[1], CultureInfo.InvariantCulture));
        }
    }
}
