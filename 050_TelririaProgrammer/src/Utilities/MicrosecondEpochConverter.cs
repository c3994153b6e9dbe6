/*
 * Converts DateTime values to and from integer microseconds since 1970-01-01 UTC.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telriria.Programmer.Utilities
{
    internal class MicrosecondEpochConverter : JsonConverter<DateTime>
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var timeInMicroseconds = reader.GetInt64();
            // Integer division drops sub-millisecond precision, so 1500999 microseconds reads as
            // 1500 ms after the epoch.
            return _epoch.AddMilliseconds(timeInMicroseconds / 1000);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            // Writes the whole number of microseconds since the epoch; 1500 ms becomes 1500000.
            writer.WriteNumberValue((value - _epoch).Ticks / 10);
        }
    }
}
