using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Writes instrument values as a JSON array of <see cref="ParameterValueEntity"/> (parameter,
    /// value text, type key), through <see cref="InstrumentValuesConverter.Common"/>, and reads
    /// them back into a new <typeparamref name="T"/>.
    /// </summary>
    public class InstrumentValuesJsonConverter<T> : JsonConverter
        where T : InstrumentValues, new()
    {
        public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            serializer.Serialize(writer, InstrumentValuesConverter.Common.ConvertInstrumentValuesToParameterValueEntities((T)value));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var entities = serializer.Deserialize<List<ParameterValueEntity>>(reader);
            var instrumentValues = new T();
            InstrumentValuesConverter.Common.ConvertParameterValueEntitiesToInstrumentValues(entities, instrumentValues);
            return instrumentValues;
        }
    }
}
