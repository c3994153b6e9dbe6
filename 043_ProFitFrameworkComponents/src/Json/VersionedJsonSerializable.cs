using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProFit.Framework.Components.Json
{
    /// <summary>
    /// Base class for JSON data that records a version number; data stored under an older version
    /// is upgraded to the current type when it is loaded.
    /// </summary>
    public abstract class VersionedJsonSerializable<TTargetType> where TTargetType : VersionedJsonSerializable<TTargetType>, new()
    {
        #region Properties

        /// <summary>
        /// The version of this serializable type.
        /// </summary>
        [JsonProperty(Order = -2147483648)]
        public virtual int Version => 1;

        /// <summary>
        /// A mapping from past serialized version numbers to past type idenfiers.
        ///
        /// The current version of this class will be deserialized directly.
        /// </summary>
        /// <remarks>
        /// Must not be a static property, but should use the version before it was changed.
        /// </remarks>
        [JsonIgnore]
        protected virtual Dictionary<int, Type> TypeConversionMap { get; }
        #endregion

        #region Operations

        /// <summary>
        /// Serializes this object to JSON.
        /// </summary>
        /// <returns>This object as a JSON string.</returns>
        public string Serialize()
        {
            // IgnoreAndPopulate leaves default-valued members out of the output; Deserialize uses
            // the same setting so those members get their defaults back.
            return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate });
        }

        /// <summary>
        /// Deserializes a JSON string to a complete implementation of <typeparamref name="TTargetType"/>.
        /// </summary>
        /// <param name="json">The JSON string to deserialize.</param>
        /// <returns>
        ///     <paramref name="json"/> deserialized to <typeparamref name="TTargetType"/>.
        /// </returns>
        public static TTargetType Deserialize(string json)
        {
            Type type = null;
            int? storedVersion = null;

            // Read out just the version of this serialized object `Version` is always
            //  the first key in the root object, so we can converse a lot of memory/compute
            //  by just checking the `Version` key at the root level.
            using (var stringReader = new StringReader(json))
            {
                using (var jsonReader = new JsonTextReader(stringReader))
                {
                    // Only Version properties on the root object count, where objectLevel is 1; a
                    // Version inside a nested object is ignored.
                    int objectLevel = 0;

                    while (jsonReader.Read())
                    {
                        if (jsonReader.TokenType == Newtonsoft.Json.JsonToken.StartObject)
                        {
                            objectLevel += 1;
                        }
                        else if (jsonReader.TokenType == Newtonsoft.Json.JsonToken.EndObject)
                        {
                            objectLevel -= 1;
                        }
                        else if (
                            jsonReader.TokenType == Newtonsoft.Json.JsonToken.PropertyName &&
                            objectLevel == 1 &&
                            (string)jsonReader.Value == nameof(Version))
                        {
                            // Read through the `:` token, the Json.Net reader doesn't take it into consideration.
                            jsonReader.Read();

                            // A Version whose value is not an integer is skipped and the scan
                            // continues. If no integer Version is found, the method throws.
                            if (jsonReader.TokenType == JsonToken.Integer)
                            {
                                storedVersion = Convert.ToInt32(jsonReader.Value, CultureInfo.InvariantCulture.NumberFormat);
                                break;
                            }
                        }
                    }

                    if (!storedVersion.HasValue)
                    {
                        throw new JsonSerializationException($"{nameof(Version)} property not found on root JSON object.");
                    }
                }
            }

            // Get the JObject so it can be converted to the correct type.
            JObject jsonObject;

            using (var stringReader = new StringReader(json))
            {
                using (var jsonReader = new JsonTextReader(stringReader))
                {
                    // The JSON is parsed a second time into a full JObject, because the first pass
                    // only read far enough to find the version.
                    jsonObject = JObject.Load(jsonReader);
                }
            }

            // Cache the current version and conversion map of the target type on first use.
            if (_cachedTTargetTypeProperties.Version == 0 && _cachedTTargetTypeProperties.TypeConversionMap == null)
            {
                TTargetType instance = Activator.CreateInstance<TTargetType>();
                _cachedTTargetTypeProperties = (instance.Version, instance.TypeConversionMap);
            }

            // Setup JsonSerializerSettings to have DefaultValueHandling be set the same as when
            //  the object was serialized.  If we don't do this, we get a bunch of weirdness with
            //  orders and values not getting put back in correctly.
            var serializerSettings = new JsonSerializerSettings();
            serializerSettings.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;

            var serializer = JsonSerializer.CreateDefault(serializerSettings);

            // We get a type, but we want to return the templated version
            //  so we need to convert it (if it isn't this objects serialized form).
            if (storedVersion == _cachedTTargetTypeProperties.Item1)
            {
                // If types match, then we can convert directly
                return jsonObject.ToObject<TTargetType>(serializer);
            }
            else if (_cachedTTargetTypeProperties.Item2?.TryGetValue(storedVersion.Value, out type) ?? false)
            {
                // If types don't match, but the type is to a known conversion
                if (!typeof(IConvertibleJsonSerializable<TTargetType>).IsAssignableFrom(type))
                {
                    throw new InvalidOperationException($"{nameof(TypeConversionMap)} returned a type for version {storedVersion.Value} of {type.FullName} which is not convertible to type {typeof(TTargetType).FullName}.");
                }

                // Each older type converts straight to TTargetType in a single Convert call.
                return ((IConvertibleJsonSerializable<TTargetType>)jsonObject.ToObject(type, serializer)).Convert();
            }
            else
            {
                // Nope!  Gtfo
                throw new JsonSerializationException($"Unsupported data version {storedVersion.Value} found for {typeof(TTargetType).FullName} (current version is {_cachedTTargetTypeProperties.Item1}).");
            }
        }

        #endregion
        /// <summary>
        /// As a static field of a generic class, this is cached separately for each TTargetType.
        /// </summary>
        private static (int Version, Dictionary<int, Type> TypeConversionMap) _cachedTTargetTypeProperties;
    }
}
