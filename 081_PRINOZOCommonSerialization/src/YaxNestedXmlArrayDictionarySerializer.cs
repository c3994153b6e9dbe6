/*
 * Converts dictionaries whose values are arrays to and from YAXLib XML, either as nested elements
 * or as one delimited string. In element form each entry becomes an Item element holding one Key
 * element and one CollectionItem element per array item. Text is turned back into keys and items
 * with Convert.ChangeType under the invariant culture. Attribute form throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using PRINOZO.Common.Extensions.System;
using YAXLib;
using YAXLib.Customization;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// A YAXLib serializer class that allows serializing dictionaries with value types of
    /// which are arrays or arrays.
    /// </summary>
    /// <remarks>
    /// .Net does not provide a way to serialize/deserialize dictionaries containing array or list values.
    /// </remarks>
    public class YaxNestedXmlArrayDictionarySerializer<TKey, TArrayItem> : ICustomSerializer<Dictionary<TKey, TArrayItem[]>> where TKey: IConvertible where TArrayItem: IConvertible
    {
        private const string ItemElementName = "Item";

        private const string KeyElementName = "Key";

        private const string CollectionItemElementName = "CollectionItem";

        /// <inheritdoc />
        public void SerializeToAttribute(Dictionary<TKey, TArrayItem[]> objectToSerialize, XAttribute attrToFill, ISerializationContext serializationContext)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Dictionary<TKey, TArrayItem[]> DeserializeFromAttribute(XAttribute attribute, ISerializationContext serializationContext)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Example: {1: [2, 3]} adds
        /// &lt;Item&gt;&lt;Key&gt;1&lt;/Key&gt;&lt;CollectionItem&gt;2&lt;/CollectionItem&gt;&lt;CollectionItem&gt;3&lt;/CollectionItem&gt;&lt;/Item&gt;
        /// to elemToFill, one Item per pair in the dictionary's enumeration order.
        /// </summary>
        public void SerializeToElement(Dictionary<TKey, TArrayItem[]> objectToSerialize, XElement elemToFill, ISerializationContext serializationContext)
        {
            objectToSerialize.ThrowIfNull(nameof(objectToSerialize));

            foreach (var pair in objectToSerialize)
            {
                var dictionaryElement = new XElement(ItemElementName);
                dictionaryElement.Add(new XElement(KeyElementName, pair.Key));
                // An empty array writes an Item with only its Key, which DeserializeFromElement
                // reads back as an empty array.
                foreach (var arrayItem in pair.Value) dictionaryElement.Add(new XElement(CollectionItemElementName, arrayItem));
                elemToFill.Add(dictionaryElement);
            }
        }
 
        public Dictionary<TKey, TArrayItem[]> DeserializeFromElement(XElement element, ISerializationContext serializationContext)
        {
            element.ThrowIfNull(nameof(element));

            var result = new Dictionary<TKey, TArrayItem[]>();
            // Only direct Item children are read; any other child elements are ignored.
            foreach (var xElement in element.Elements(ItemElementName))
            {
                // Single throws unless the Item has exactly one Key element, and ChangeType throws
                // if its text does not convert to TKey.
                var key = (TKey)Convert.ChangeType(xElement.Elements(KeyElementName).Single().Value, typeof(TKey), CultureInfo.InvariantCulture);
                var value = xElement.Elements(CollectionItemElementName).Select(x => (TArrayItem)Convert.ChangeType(x.Value, typeof(TArrayItem), CultureInfo.InvariantCulture)).ToArray();
                // Add throws if two Items carry the same key.
                result.Add(key, value);
            }

            return result;
        }

        /// <inheritdoc />
        public string SerializeToValue(Dictionary<TKey, TArrayItem[]> objectToSerialize, ISerializationContext serializationContext)
        {
            objectToSerialize.ThrowIfNull(nameof(objectToSerialize));

            // Entries are joined with ';' and each entry's items with ','; for example {1: [2, 3],
            // 4: [5]} becomes "1:2,3;4:5".
            return string.Join(";", objectToSerialize.Select(x => $"{x.Key}:{string.Join(",", x.Value)}"));
        }

        /// <inheritdoc />
        public Dictionary<TKey, TArrayItem[]> DeserializeFromValue(string value, ISerializationContext serializationContext)
        {
            value.ThrowIfNull(nameof(value));
            // Empty or whitespace text yields an empty dictionary rather than a parse attempt.
            if (string.IsNullOrWhiteSpace(value)) return new Dictionary<TKey, TArrayItem[]>();

            var dictionary = new Dictionary<TKey, TArrayItem[]>();
            foreach (var dictionaryItem in value.Split(';'))
            {
                // For "4:5" this gives key text "4" and item text "5"; only the first two pieces
                // are read.
                var itemElements = dictionaryItem.Split(':');
                var key = (TKey)Convert.ChangeType(itemElements[0], typeof(TKey), CultureInfo.InvariantCulture);
                var arrayItems = itemElements[1].Split(',').SelectToArray(x => (TArrayItem)Convert.ChangeType(x, typeof(TArrayItem), CultureInfo.InvariantCulture));
                // Add throws if a key appears twice in the string.
                dictionary.Add(key, arrayItems);
            }

            return dictionary;
        }
    }
}
