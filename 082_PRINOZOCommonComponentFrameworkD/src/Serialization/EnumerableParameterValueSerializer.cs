/*
 * Wraps the element serializers so that whole collections can be stored, using the key "list:"
 * followed by the element's key. Serialize chooses an element serializer from each element's
 * runtime type, escapes each result, joins them with commas and records the one shared element
 * key. Deserialize removes the prefix and chooses the element serializer by its key. It then
 * splits the text on unescaped commas, unescapes each piece and lets that serializer build the
 * typed collection.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Supports serialization of <see cref="IEnumerable{T}"/> (the <c>T</c> defines the element serializer).
    /// </summary>
    public class EnumerableParameterValueSerializer : IParameterValueSerializer
    {
        /// <summary>
        /// Searched in order by both lookups, so the first matching serializer always wins.
        /// </summary>
        private readonly IReadOnlyCollection<IParameterValueElementSerializer> _supportedElementSerializers;

        private const string ListPrefix = "list:";

        public EnumerableParameterValueSerializer(IEnumerable<IParameterValueElementSerializer> supportedElementSerializers)
        {
            _supportedElementSerializers = supportedElementSerializers.ThrowIfNull(nameof(supportedElementSerializers)).AsReadOnlyCollection();
        }

        /// <summary>
        /// Accepts any non-generic IEnumerable, string included. Where this serializer sits in a
        /// lookup list therefore decides whether element serializers are asked first.
        /// </summary>
        public bool SupportsType(Type type) => typeof(System.Collections.IEnumerable).IsAssignableFrom(type);

        public bool SupportsTypeKey(string typeKey)
        {
            // A null key or one without the prefix is rejected. "list:int" is accepted when some
            // element serializer supports "int".
            if (!(typeKey?.StartsWith(ListPrefix, StringComparison.Ordinal) ?? false)) return false;
            var elementTypeKey = typeKey.Substring(ListPrefix.Length);

            return _supportedElementSerializers.Any(serializer => serializer.SupportsTypeKey(elementTypeKey));
        }

        /// <summary>
        /// Every element must produce the same type key; an empty list or mixed element types make
        /// Single throw. Elements are joined by commas; a backslash or comma inside an element is
        /// escaped with a backslash.
        /// </summary>
        public string Serialize(object value, out string typeKey)
        {
            var valueEnumerable = (System.Collections.IEnumerable) value;
            var elementTypeKeys = new HashSet<string>();
            // Select is lazy, so elementTypeKeys is filled only while string.Join enumerates. That
            // is why Single is called after the join and not before.
            var serialized = string.Join(",", valueEnumerable.Cast<object>().Select(element =>
            {
                // The runtime type of each element chooses its serializer, so a collection
                // declared as object can still be stored when all of its elements are of one
                // supported type.
                var serializedElement = GetParameterValueElementSerializer(element.GetType()).Serialize(element, out var elementTypeKey);
                elementTypeKeys.Add(elementTypeKey);
                // Backslashes are doubled before commas are escaped, so a\,b is written as a\\\,b.
                // The split in Deserialize breaks only at a comma preceded by an even number of
                // backslashes, which keeps this element whole.
                return serializedElement.Replace(@"\", @"\\").Replace(",", @"\,");
            }));

            // The collection key is the prefix plus the single element key, for example
            // "list:double".
            typeKey = ListPrefix + (elementTypeKeys.Single());
            return serialized;
        }

        public object Deserialize(string valueAsString, string typeKey)
        {
            // Expects the key to start with "list:", as SupportsTypeKey checks. Only the part
            // after the prefix chooses the element serializer.
            var elementTypeKey = typeKey.Substring(ListPrefix.Length);
            var elementSerializer = GetParameterValueElementSerializer(elementTypeKey);

            // Splits at the commas that no backslash escapes.
            var elementsAsString = Regex.Split(valueAsString.ThrowIfNull(nameof(valueAsString)), @"(?<=(?:^|[^\\])(?:\\\\)*),");
            // Splitting an empty string yields one empty piece. Here that piece is treated as zero
            // elements rather than as one empty element.
            if (elementsAsString.Length == 1 && string.IsNullOrEmpty(elementsAsString[0]))
                elementsAsString = Array.Empty<string>();

            // A single regex pass turns \\ into \ and \, into a comma, reversing the escaping done
            // in Serialize. The sequence stays lazy until it is consumed.
            var deserialized = elementsAsString.Select(element => elementSerializer.Deserialize(Regex.Replace(element, @"\\([\\,])", "$1"), elementTypeKey));
            // The element serializer builds the final typed collection and receives the element
            // count up front.
            return elementSerializer.ConvertEnumerable(deserialized, elementsAsString.Length);
        }

        /// <summary>
        /// Lookup used when reading. The first element serializer that supports the key wins, and
        /// no match throws ArgumentException.
        /// </summary>
        private IParameterValueElementSerializer GetParameterValueElementSerializer(string typeKey)
        {
            var serializer = _supportedElementSerializers.FirstOrDefault(s => s.SupportsTypeKey(typeKey));
            if (serializer == null)
            {
                throw new ArgumentException($"Deserializing values of type {typeKey} is not supported", nameof(typeKey));
            }

            return serializer;;
        }

        /// <summary>
        /// Lookup used when writing, by runtime type. No match throws InvalidOperationException.
        /// </summary>
        private IParameterValueElementSerializer GetParameterValueElementSerializer(Type type)
        {
            var serializer = _supportedElementSerializers.FirstOrDefault(s => s.SupportsType(type));
            if (serializer == null)
            {
                throw new InvalidOperationException($"Serializing type {type.Name} is not supported");
            }

            return serializer;
        }
    }
}
