using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// Serializes a JSON object embedded in a string variable to a nested object.
    /// </summary>
    public class NestedJsonSerializer : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            // Only string members are handled, so this converter suits string properties whose
            // content is itself a JSON object.
            return objectType == typeof(string);
        }

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null token reads as a null string.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // An empty or whitespace string token is passed through as is, matching what WriteJson
            // emits for such strings.
            if (reader.Value is string stringValue && string.IsNullOrWhiteSpace(stringValue))
            {
                return stringValue;
            }
            else
            {
                // Anything else must be a JSON object at the reader; the nested object is read
                // whole and returned as indented text.
                var jProp = JObject.Load(reader);
                return jProp.ToString(Formatting.Indented);
            }
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value throws here rather than being written as a JSON null.
            var jsonString = (string)value.ThrowIfNull(nameof(value));
            if (string.IsNullOrWhiteSpace(jsonString))
            {
                /* Return the given string if it's null or whitespace. */
                writer.WriteValue(jsonString);
            }
            else
            {
                /* Treat the given string as a block of JSON if it is non-null and non-whitespace. */
                JObject.Parse((string)value).WriteTo(writer);
            }
        }
    }
}
