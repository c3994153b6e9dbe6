/*
 * Writes a dictionary as a series of Item elements and reads that shape back. Each Item holds a
 * Key element with the key as invariant-culture text and a Value element filled by
 * YaxNestedXmlSerializer. Keys are written through IConvertible and read back with
 * Convert.ChangeType, so TKey must round-trip through its invariant string. Only element form is
 * supported; the attribute and plain-value members all throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using PRINOZO.Common.Extensions.System;
using YAXLib.Customization;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// A YAXLib custom serializer for dictionaries whose values are XML documents held as strings: each
    /// value is written as a nested element, the XML counterpart of <see cref="NestedJsonDictionarySerializer{TKey}"/>.
    /// </summary>
    public class YaxNestedXmlDictionarySerializer<TKey> : ICustomSerializer<Dictionary<TKey, string>> where TKey : IConvertible
    {
        private const string ItemElementName = "Item";

        private const string KeyElementName = "Key";

        private const string ValueElementName = "Value";

        /// <summary>
        /// One instance exists per closed TKey type, and it is reused for every value.
        /// </summary>
        private static readonly YaxNestedXmlSerializer ValueSerializer = new YaxNestedXmlSerializer();

        public void SerializeToElement(Dictionary<TKey, string> objectToSerialize, XElement elemToFill, ISerializationContext serializationContext)
        {
            objectToSerialize.ThrowIfNull(nameof(objectToSerialize));

            foreach (var pair in objectToSerialize)
            {
                var valueElement = new XElement(ValueElementName);
                ValueSerializer.SerializeToElement(pair.Value, valueElement, serializationContext);
                // For a key of 3 the result is <Item><Key>3</Key><Value>…</Value></Item>, with the
                // Value content written by the nested serializer before the Item is added.
                elemToFill.Add(new XElement(ItemElementName, new XElement(KeyElementName, pair.Key.ToString(CultureInfo.InvariantCulture)), valueElement));
            }
        }

        public Dictionary<TKey, string> DeserializeFromElement(XElement element, ISerializationContext serializationContext)
        {
            element.ThrowIfNull(nameof(element));

            var result = new Dictionary<TKey, string>();
            // Child elements not named Item are skipped.
            foreach (var item in element.Elements(ItemElementName))
            {
                // Single() throws when an Item has no Key or Value, or more than one.
                var key = (TKey)Convert.ChangeType(item.Elements(KeyElementName).Single().Value, typeof(TKey), CultureInfo.InvariantCulture);
                // Dictionary.Add throws ArgumentException on a duplicate key, so two Items whose
                // keys convert to the same value make the read fail.
                result.Add(key, ValueSerializer.DeserializeFromElement(item.Elements(ValueElementName).Single(), serializationContext));
            }

            return result;
        }

        public void SerializeToAttribute(Dictionary<TKey, string> objectToSerialize, XAttribute attrToFill, ISerializationContext serializationContext)
        {
            // Attributes cannot hold nested documents.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reading from an attribute is not supported either, which matches the writer.
        /// </summary>
        public Dictionary<TKey, string> DeserializeFromAttribute(XAttribute attribute, ISerializationContext serializationContext)
        {
            throw new NotSupportedException();
        }

        public string SerializeToValue(Dictionary<TKey, string> objectToSerialize, ISerializationContext serializationContext)
        {
            throw new NotSupportedException();
        }

        public Dictionary<TKey, string> DeserializeFromValue(string value, ISerializationContext serializationContext)
        {
            throw new NotSupportedException();
        }
    }
}
