/*
 * Converts DateTimeOffset values to and from strings under the "dateTimeOffset" type key. Writing
 * uses one shared, culture-independent DateTimeFormatInfo. Reading parses with the invariant
 * culture and, if that fails, retries once after removing a second time-zone offset at the end of
 * the text.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    public class DateTimeOffsetParameterValueSerializer : ParameterValueElementSerializerBase<DateTimeOffset>
    {
        /// <summary>
        /// Created with the parameterless constructor, so the output does not follow the current
        /// culture. All instances share it, which is why Serialize locks on it.
        /// </summary>
        private static readonly DateTimeFormatInfo _dateTimeFormatInfo = new DateTimeFormatInfo();

        protected override string TypeKey => "dateTimeOffset";

        protected override string Serialize(object value)
        {
            lock (_dateTimeFormatInfo)
            {
                var v = (DateTimeOffset)value.ThrowIfNull(nameof(value));
                return v.ToString(_dateTimeFormatInfo);
            }
        }

        public override object Deserialize(string valueAsString, string typeKey)
        {
            valueAsString.ThrowIfNullOrWhiteSpace(nameof(valueAsString));
            try
            {
                return DateTimeOffset.Parse(valueAsString, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                try
                {
                    // Matches an offset followed by a space and a second offset at the end of the
                    // text, and keeps only the first one: "... +01:00 +01:00" becomes "...
                    // +01:00".
                    var timeZonePattern = @"([+-]\d{2}:\d{2}) [+-]\d{2}:\d{2}\s*$";
                    valueAsString = Regex.Replace(valueAsString, timeZonePattern, "$1");
                    return DateTimeOffset.Parse(valueAsString, CultureInfo.InvariantCulture);
                }
                catch
                { }

                // Reached only when the retry also fails. Any error from the retry is discarded,
                // and the first FormatException is rethrown.
                throw;
            }
        }
    }
}
