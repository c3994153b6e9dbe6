/*
 * JSON converter for a Dictionary<TKey, String> whose values already hold JSON text. Values are
 * embedded as real nested JSON instead of escaped strings, and keys become property names through
 * invariant-culture conversion. For example, key 5 with value {"a":1} is written as {"5":{"a":1}}.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRINOZO.Common.Serialization
{
	using PRINOZO.Common.Extensions.System;

	public class NestedJsonDictionarySerializer<TKey>
		: JsonConverter
		where TKey : IConvertible
	{
		public override Boolean CanConvert(Type objectType)
		{
			return objectType == typeof(Dictionary<TKey, String>);
		}

		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
		{
			var jO = JObject.Load(reader).ThrowIfNull(nameof(reader));

			var result = new Dictionary<TKey, String>();
			foreach(var property in jO.Properties())
			{
				// Keys that convert to the same value, such as "1" and "01" for int, make Add
				// throw ArgumentException.
				var key = (TKey)Convert.ChangeType(property.Name, typeof(TKey), CultureInfo.InvariantCulture);
				// JToken.ToString returns indented JSON, so a value read back has the same content
				// but may have different whitespace from the text first written.
				var value = property.Value.ToString();
				result.Add(key,value);
			}

			return result;
		}

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
		{
			var dict = (Dictionary<TKey, String>)value.ThrowIfNull(nameof(value));

			var properties = new List<JProperty>(dict.Count);
			foreach (var keyValue in dict)
			{
				// Each value must be valid JSON; plain text such as hello makes JToken.Parse
				// throw.
				var val = JToken.Parse(keyValue.Value);
				properties.Add(new JProperty(keyValue.Key.ToString(CultureInfo.InvariantCulture), val));
			}

			var jO = new JObject(properties);
			jO.WriteTo(writer);
		}
	}
}
