/*
 * Converts DateTime values to and from YAXLib XML attributes, elements and plain strings in a
 * culture-independent round-trip form; the attribute and element methods all go through the two
 * value methods.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

using YAXLib;
using YAXLib.Customization;

namespace PRINOZO.Common.Serialization
{
	public class InvariantCultureDateSerializer : ICustomSerializer<DateTime>
	{
		public void SerializeToAttribute(DateTime objectToSerialize, XAttribute attrToFill, ISerializationContext serializationContext)
		{
			attrToFill.Value = SerializeToValue(objectToSerialize, serializationContext);
		}

		public void SerializeToElement(DateTime objectToSerialize, XElement elemToFill, ISerializationContext serializationContext)
		{
			elemToFill.Value = SerializeToValue(objectToSerialize, serializationContext);
		}

		public String SerializeToValue(DateTime objectToSerialize, ISerializationContext serializationContext)
		{
			// The "O" format writes full fractional seconds plus a Kind marker (Z for Utc, an
			// offset for Local, nothing for Unspecified), so the text never depends on the
			// machine's culture.
			return objectToSerialize.ToString("O", CultureInfo.InvariantCulture);
		}

		public DateTime DeserializeFromAttribute(XAttribute attribute, ISerializationContext serializationContext)
		{
			return DeserializeFromValue(attribute.Value, serializationContext);
		}

		public DateTime DeserializeFromElement(XElement element, ISerializationContext serializationContext)
		{
			return DeserializeFromValue(element.Value, serializationContext);
		}

		public DateTime DeserializeFromValue(String value, ISerializationContext serializationContext)
		{
			// RoundtripKind restores the Kind from that marker; unparseable text throws
			// FormatException.
			return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
	}
}
