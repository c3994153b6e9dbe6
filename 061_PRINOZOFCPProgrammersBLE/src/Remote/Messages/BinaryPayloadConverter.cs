/*
 * Converts byte payloads to and from base64 JSON strings, for example the bytes 1, 2, 3 to "AQID"
 * and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using Newtonsoft.Json;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
    public class BinaryPayloadConverter : JsonConverter<IEnumerable<byte>>
    {
        public override IEnumerable<byte> ReadJson(JsonReader reader, Type objectType, IEnumerable<byte> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // The token value must be a base64 string; the result is a new byte array decoded from
            // it.
            return Convert.FromBase64String((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, IEnumerable<byte> value, JsonSerializer serializer)
        {
            writer.WriteValue(Convert.ToBase64String(value.ToArray()));
        }
    }
}
