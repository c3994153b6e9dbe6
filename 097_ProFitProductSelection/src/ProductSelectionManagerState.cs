/*
 * Carries a catalog ID and one XML string per side: the snapshot that
 * ProductSelectionManager.Serialize fills and DeserializeInto consumes. WriteXml emits a version
 * element, the catalog ID and then the right and left side strings. ReadXml checks the element's
 * Assembly attribute against this type and passes each child element to ReadXmlElement until the
 * closing tag.
 */
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Xml;

namespace ProFit.ProductSelection
{
	public class ProductSelectionManagerState : IXmlTextSerializable
	{
		/// <summary>
		/// A null side means no selected instrument; it is written as empty text and read back as
		/// null.
		/// </summary>
		public IPair<string> SideSerializations = new Pair<string>();

		#region Implementation of IXmlSerializable

		private const string ASSEMBLY = "Assembly";

		private const string XML_ERROR = "The object cannot be deserialized from the XML provided.";

		private const string TAG_CATALOG_ID = "CatalogID";

		private int m_catalogID;

		private const string TAG_LEFT_SIDE          = "LeftSide";

		private const string TAG_RIGHT_SIDE         = "RightSide";

		private const string TAG_SERIALIZATIONVERSION = "SerializationVersion";

		private const string TAG_VALUE              = "Value";

		/// <summary>
		/// Get/set the catalog ID.
		/// </summary>
		public int CatalogID
		{
			get { return m_catalogID; }
			set { m_catalogID = value; }
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(TAG_SERIALIZATIONVERSION);
			// The version is written as 1; ReadXmlElement returns false for this element, so
			// reading skips it.
			writer.WriteAttributeString(TAG_VALUE, "1");
			writer.WriteEndElement();

			writer.WriteStartElement(TAG_CATALOG_ID);
			writer.WriteAttributeString(TAG_VALUE, m_catalogID.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteStartElement(TAG_RIGHT_SIDE);
			// The side's XML goes in as text, so the writer escapes it; a null side becomes an
			// empty element.
			writer.WriteString(SideSerializations.Right ?? string.Empty);
			writer.WriteEndElement();

			writer.WriteStartElement(TAG_LEFT_SIDE);
			writer.WriteString(SideSerializations.Left ?? string.Empty);
			writer.WriteEndElement();
		}

		/// <summary>
		/// The reader must sit on this object's start element, whose Assembly attribute and name
		/// resolve the type; a missing attribute or a different type throws SerializationException.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			var elementName = reader.Name;

			// Read the assembly that describes the concrete type of this object, and make sure it matches this type.
			if (!reader.MoveToAttribute(ASSEMBLY))
			{
				throw new SerializationException(XML_ERROR);
			}
			var assemblyName = reader.Value;

			if (GetType() != XmlTextSerializer.ResolveType(assemblyName, elementName))
			{
				throw new SerializationException(XML_ERROR);
			}
			// Now deserialize all child elements into this object.
			while (!reader.EOF)
			{
				reader.Read();
				// Stops after consuming the matching end element, which leaves the reader just
				// past this object.
				if (reader.Name == elementName && reader.NodeType == XmlNodeType.EndElement)
				{
					reader.Read();
					break;
				}

				if (reader.NodeType == XmlNodeType.Element)
				{
					ReadXmlElement(reader);
				}
			}
		}

		/// <summary>
		/// Returns true when the element was recognised and consumed, false otherwise.
		/// </summary>
		public bool ReadXmlElement(XmlReader reader)
		{
			if (reader.Name == TAG_CATALOG_ID)
			{
				reader.MoveToAttribute(TAG_VALUE);
				// A non-numeric Value makes int.Parse throw.
				m_catalogID = int.Parse(reader.Value, CultureInfo.InvariantCulture);
				return true;
			}

			if (reader.Name == TAG_RIGHT_SIDE)
			{
				var serialization = reader.ReadString();
				// Whitespace-only text counts as no selection, matching WriteXml's empty output
				// for null.
				SideSerializations.Right = string.IsNullOrWhiteSpace(serialization) ? null : serialization;
				return true;
			}

			if (reader.Name == TAG_LEFT_SIDE)
			{
				var serialization = reader.ReadString();
				SideSerializations.Left = string.IsNullOrWhiteSpace(serialization) ? null : serialization;
				return true;
			}

			return false;
		}

		#endregion
	}
}
