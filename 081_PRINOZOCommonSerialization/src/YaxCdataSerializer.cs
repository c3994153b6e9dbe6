using System.Xml.Linq;
using YAXLib;
using YAXLib.Customization;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// A YAXLib custom serializer that serializes any text inside CDATA.
    /// </summary>
    public class YaxCdataSerializer : ICustomSerializer<string>
    {
        public void SerializeToElement(string objectToSerialize, XElement elemToFill, ISerializationContext serializationContext)
        {
            // Text is written as CDATA, so markup characters inside it are kept without escaping.
            elemToFill.Add(new XCData(objectToSerialize));
        }

        public string DeserializeFromElement(XElement element, ISerializationContext serializationContext)
        {
            // Value returns the text of the CDATA, so reading gives back exactly the string that
            // was written.
            return element.Value;
        }

        public void SerializeToAttribute(string objectToSerialize, XAttribute attrToFill, ISerializationContext serializationContext)
        {
            /* This method should never be called unless someone constructed the serializer with
             * YAXSerializationOptions.CanSerializeToAttributes or placed the [YAXAttributeFor] or
             * [YAXAttributeForClass] attribute on the class, neither of which is the case here. */
            attrToFill.Value = objectToSerialize;
        }

        public string DeserializeFromAttribute(XAttribute attribute, ISerializationContext serializationContext)
        {
            /* This method should never be called unless someone constructed the serializer with
             * YAXSerializationOptions.CanSerializeToAttributes or placed the [YAXAttributeFor] or
             * [YAXAttributeForClass] attribute on the class, neither of which is the case here. */
            return attribute.Value;
        }

        /// <summary>
        /// Values are passed through unchanged in both directions.
        /// </summary>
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
