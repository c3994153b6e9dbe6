/*
 * Describes one connected device as its maximum transmission unit plus a map from each Uuid to a
 * sequence of Uuids. The map's converter reads string keys and string arrays and parses every
 * entry as hex into Uuid, and on write serializes the dictionary after making sure the serializer
 * has a Uuid converter. TypeExtensions.IsA supplies the generic checks that CanConvert uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
    [JsonObject]
    public class ConnectedSingleDeviceInformation : IConnectedSingleDeviceInformation
    {
        [JsonProperty]
        public int MaximumTransmissionUnit { get; set; }

        [JsonProperty(ItemConverterType = typeof(JsonUuidConverter))]
        [JsonConverter(typeof(ServicesDictionaryConverter))]
        public Dictionary<Uuid, IEnumerable<Uuid>> Services { get; set; }
    }

    public class ServicesDictionaryConverter : JsonConverter
    {
        public override bool CanWrite => true;

        public override bool CanConvert(Type objectType)
        {
            // Example: Dictionary<Uuid, IEnumerable<Uuid>> implements IDictionary<Uuid,
            // IEnumerable<Uuid>>, its first argument is Uuid and its second is IEnumerable<Uuid>,
            // so it is accepted.
            return objectType.IsA(typeof(IDictionary<,>)) &&
                objectType.GetGenericArguments()[0].IsA(typeof(Uuid)) &&
                objectType.GetGenericArguments()[1].IsA(typeof(IEnumerable<Uuid>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            FixMissingJsonUuidSerializer(serializer);

            Dictionary<string, string[]> dictionary = new Dictionary<string, string[]>();
            serializer.Populate(reader, dictionary);
            var toReturn = new Dictionary<Uuid, IEnumerable<Uuid>>();
            foreach (var values in dictionary)
            {
                // Select is lazy, so the value strings are parsed when the sequence is enumerated,
                // and again on each later enumeration.
                var value = values.Value.Select(s => Uuid.ParseFromHexString(s));
                // If two key strings parse to equal Uuid values, Add throws ArgumentException.
                toReturn.Add(Uuid.ParseFromHexString(values.Key), value);
            }

            return toReturn;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            FixMissingJsonUuidSerializer(serializer);

            JToken t = JToken.FromObject(value, serializer);

            t.WriteTo(writer);
        }

        void FixMissingJsonUuidSerializer(JsonSerializer serializer)
        {
            // Adds the converter to the serializer passed in, so later calls that reuse that
            // serializer find one and add no second one.
            if (!serializer.Converters.Any(c => c.CanConvert(typeof(Uuid))))
            {
                serializer.Converters.Add(new JsonUuidConverter());
            }
        }
    }

    static class TypeExtensions
    {
        public static bool IsA(this Type type, Type typeToBe)
        {
            if (!typeToBe.IsGenericTypeDefinition)
            {
                return typeToBe.IsAssignableFrom(type);
            }
            // For a generic definition the candidates are the type itself, its interfaces when the
            // target is an interface, and every base type up the chain; any constructed generic of
            // that definition counts as a match.
            var toCheckTypes = new List<Type> { type };
            if (typeToBe.IsInterface)
            {
                toCheckTypes.AddRange(type.GetInterfaces());
            }
            for (var reflectedType = type; reflectedType.BaseType != null; reflectedType = reflectedType.BaseType)
            {
                toCheckTypes.Add(reflectedType.BaseType);
            }
            return toCheckTypes.Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeToBe);
        }
    }
}
