/*
 * Newtonsoft.Json converter that writes a Uuid as its ToString text and reads one back by parsing
 * a dash-separated hex string.
 */
using PRINOZO.FCP.Programmers.Connection.Gatt;
using Newtonsoft.Json;
using System;

namespace PRINOZO.FCP.Programmers.BLE.Remote;

public class JsonUuidConverter : JsonConverter<Uuid>
{
    public override Uuid? ReadJson(JsonReader reader, Type objectType, Uuid? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // The token value is cast to string, so a non-string token throws instead of converting.
        return Uuid.ParseFromHexString((string?)reader.Value, '-');
    }

    public override void WriteJson(JsonWriter writer, Uuid value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString());
    }
}
