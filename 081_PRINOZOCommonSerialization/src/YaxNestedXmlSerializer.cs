using System.Linq;
using System.Xml.Linq;
using YAXLib.Customization;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// A YAXLib custom serializer that writes a string holding an XML document as a nested element, the
    /// XML counterpart of <see cref="NestedJsonSerializer"/>.
    /// </summary>
    public class YaxNestedXmlSerializer : ICustomSerializer<string>
    {
        public void SerializeToElement(string objectToSerialize, XElement elemToFill, ISerializationContext serializationContext)
        {
            // Null or whitespace is written as text; anything else must be one XML element. A byte
            // order mark, which text decoded from a serializer's UTF-8 output keeps, is skipped.
            if (string.IsNullOrWhiteSpace(objectToSerialize))
            {
                elemToFill.Value = objectToSerialize ?? string.Empty;
            }
            else
            {
                elemToFill.Add(XElement.Parse(objectToSerialize.TrimStart('\uFEFF')));
            }
        }

        public string DeserializeFromElement(XElement element, ISerializationContext serializationContext)
        {
            var nested = element.Elements().FirstOrDefault();
            return nested == null ? element.Value : nested.ToString();
        }

        public void SerializeToAttribute(string objectToSerialize, XAttribute attrToFill, ISerializationContext serializationContext)
        {
            attrToFill.Value = objectToSerialize;
        }

        public string DeserializeFromAttribute(XAttribute attribute, ISerializationContext serializationContext)
        {
            return attribute.Value;
        }

        public string SerializeToValue(string objectToSerialize, ISerializationContext serializationContext)
        {
            return objectToSerialize;
        }

        public string DeserializeFromValue(string value, ISerializationContext serializationContext)
        {
            return value;
        }
    }
}
