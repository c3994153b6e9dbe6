/*
 * Reads and writes ErrorType as its enum member name in JSON.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using Newtonsoft.Json;
using FC = System.FormattableString;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
    public class ErrorTypeConverter : JsonConverter<ErrorType>
    {
        public override ErrorType ReadJson(JsonReader reader, Type objectType, ErrorType existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Enum.TryParse here is case-sensitive and also accepts numeric strings; a null or
            // unrecognized name falls back to Unknown.
            if (Enum.TryParse((string)reader.Value, out ErrorType value))
            {
                return value;
            }

            return ErrorType.Unknown;
        }

        public override void WriteJson(JsonWriter writer, ErrorType value, JsonSerializer serializer)
        {
            // Invariant formatting of an enum yields its name, so None writes "None".
            writer.WriteValue(FC.Invariant($"{value}"));
        }
    }
}
