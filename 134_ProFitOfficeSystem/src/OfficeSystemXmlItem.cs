using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using ProFit.Framework.Components.Xml;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Base for items whose private data is XML text; version 0 records are read through the legacy
	/// path, newer ones through XmlTextSerializer.
	/// </summary>
	public abstract class OfficeSystemXmlItem : OfficeSystemItem, IOfficeSystemItem, IOfficeSystemXmlItem
	{
		/// <summary>Initializes a new instance of the <see cref="OfficeSystemXmlItem" /> class for creation.</summary>
		/// <param name="subType">The item type subtype.</param>
		public OfficeSystemXmlItem(byte subType)
			: base(subType)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="OfficeSystemXmlItem" /> class for materialization.</summary>
		/// <param name="itemRecord">The persistent item record.</param>
		public OfficeSystemXmlItem(IOfficeSystemItemRecord itemRecord)
			: base(itemRecord)
		{
		}

		/// <summary>Read-only reference to the serialized version.</summary>
		protected const byte LegacySerializationVersion = 0;

		/// <summary>Reference to the Data <see cref="XmlTextSerializerWrapper" />.</summary>
		private IXmlTextSerializable _data;

		/// <summary>The user description parsed from legacy metadata.</summary>
		private string _legacyUserDescription;

		/// <summary>The product name parsed from legacy metadata.</summary>
		private string _legacyProductName;

		/// <summary>The unparsed legacy item description.</summary>
		private string _legacyItemDescription;

		/// <summary>Gets the current version number to be saved when serializing the item.</summary>
		protected override byte CurrentSerializationVersion
		{
			// Version 1 is written on save, so an item saved again no longer counts as legacy
			// (version 0).
			get { return 1; }
		}

		/// <summary>Gets the <see cref="IXmlTextSerializable" /> data.</summary>
		public IXmlTextSerializable Data
		{
			get
			{
				// Data is loaded lazily; reading it before the first fetch triggers
				// deserialization.
				if (NeedsFetch)
				{
					Fetch();
				}

				return _data;
			}
			set { SetPersistedProperty(ref _data, value); }
		}

		/// <summary>Performs initialization for new instances.</summary>
		protected override void Initialize()
		{
			base.Initialize();
			_legacyItemDescription = null;
			_legacyUserDescription = null;
			_legacyProductName = null;
		}

		/// <summary>Initializes instance metadata from an item record.</summary>
		protected override void InitializeMetadataFromRecord(IOfficeSystemItemRecord itemRecord)
		{
			// Only legacy records keep the raw description, which is parsed on demand by
			// TryParseLegacyItemDescription.
			if (IsLegacy)
			{
				_legacyItemDescription = itemRecord.Description;
			}

			base.InitializeMetadataFromRecord(itemRecord);
		}

		/// <summary>Deserializes the item data (private data) of this instance.</summary>
		/// <param name="itemDataStream">The stream for deserializing the item.</param>
		/// <param name="debug">Flag specifying whether to return a debug string.</param>
		/// <returns>Returns an optional debug string.</returns>
		protected override string DeserializeItemData(MemoryStream itemDataStream, bool debug)
		{
			// An empty stream leaves Data unchanged and returns no debug string.
			if (itemDataStream.Length > 0)
			{
				_data = IsLegacy
					? DeserializeLegacyItemData(itemDataStream)
					: XmlTextSerializer.Deserialize(itemDataStream);
				if (debug)
				{
					return XmlTextSerializer.GetXmlDebugString(itemDataStream.ToArray());
				}
			}
			return null;
		}

		/// <summary>Serializes the item data (private data) of this instance.</summary>
		/// <returns>Returns the serialized data.</returns>
		protected override byte[] SerializeItemData()
		{
			return _data == null ? null : XmlTextSerializer.Serialize(_data, System.Text.Encoding.UTF8);
		}

		/// <summary>Decompresses the specified data.</summary>
		/// <param name="data">The data to decompress.</param>
		/// <returns>Returns the decompressed data.</returns>
		protected override MemoryStream DecompressItemData(byte[] data)
		{
			// Only legacy data needs the binary wrapper unpacked; newer data uses the base
			// decompression.
			if (!IsLegacy)
			{
				return base.DecompressItemData(data);
			}

			using var dataStream = new MemoryStream(data);
			// Legacy data is a binary-formatted object whose "ItemArray" field holds the
			// bzip2-compressed bytes.
			var dataObject = (BinaryFormatDataStructure.BinaryObject) BinaryFormatDataStructure.NRBFReader.ReadStream(dataStream);
			using var uncompressedDataStream = new MemoryStream((byte[]) dataObject["ItemArray"]);
			return uncompressedDataStream.DecompressBZip2();
		}

		#region Legacy Serialization

		/// <summary>Gets a value indicating whether this item was deserialized from a legacy format.</summary>
		public bool IsLegacy
		{
			get { return DataHeader.SerializationVersion == LegacySerializationVersion; }
		}

		/// <summary>Gets the description, if available, from legacy metadata.</summary>
		public string LegacyUserDescription
		{
			get
			{
				// Parsing runs once; it clears the raw description afterwards, so later calls
				// return the cached values.
				TryParseLegacyItemDescription();
				return _legacyUserDescription;
			}
		}

		/// <summary>Gets the product name, if available, from legacy metadata.</summary>
		public string LegacyProductName
		{
			get
			{
				TryParseLegacyItemDescription();
				return _legacyProductName;
			}
		}

		/// <summary>The known delimiters in legacy item description fields.</summary>
		private static readonly string[] LegacyDescriptionDelimiters = {") |", "):"};

		/// <summary>The known delimiter used to separate the product name from the rest of the legacy item description.</summary>
		private const string LegacyProductNameDelimiter = " (";

		/// <summary>Attempts to parse out data from a legacy item description value.</summary>
		private void TryParseLegacyItemDescription()
		{
			if (_legacyItemDescription == null)
			{
				return;
			}

			int ix;
			// Delimiters are tried in order and the first match wins; text after it becomes the
			// user description. For "Name (Left): notes" the description is "notes".
			foreach (string delimiter in LegacyDescriptionDelimiters)
			{
				int delimiterIndex = _legacyItemDescription.IndexOf(delimiter);
				if (delimiterIndex > -1)
				{
					string data = _legacyItemDescription.Substring(delimiterIndex + delimiter.Length).Trim();
					_legacyUserDescription = string.IsNullOrWhiteSpace(data) ? null : data;
					break;
				}
			}

			// The product name is the text before the first " (", so "Name (Left): notes" yields
			// "Name".
			ix = _legacyItemDescription.IndexOf(LegacyProductNameDelimiter);
			if (ix > -1)
			{
				string data = _legacyItemDescription.Substring(0, ix).Trim();
				if (Type == ProFit.OfficeSystem.Interface.ItemRecordType.Fitting
				    || Type == ProFit.OfficeSystem.Interface.ItemRecordType.FittingOppositeSide)
				{
					// Fitting descriptions carry an extra trailing word before " (", which is
					// dropped by cutting at the last space.
					ix = data.LastIndexOf(" "); // remove side
					if (ix > -1)
					{
						data = data.Substring(0, ix).Trim();
					}
				}

				_legacyProductName = string.IsNullOrWhiteSpace(data) ? null : data;
			}

			_legacyItemDescription = null;
		}

		/// <summary>Gets the XML element name of the legacy item data.</summary>
		protected virtual string LegacyItemDataXmlElement
		{
			get;
		}

		/// <summary>Indicates whether the legacy item data element/object is optional for deserialization (default = false).</summary>
		protected virtual bool IsLegacyItemDataOptional
		{
			get { return false; }
		}

		/// <summary>Deserializes the legacy format into the item data object.</summary>
		/// <returns>Returns the legacy item data object.</returns>
		/// <remarks>
		/// The legacy item data is an XML fragment serialized from an XmlTextSerializerWrapper object stored in
		/// a .NET ObjectContainer (the legacy item data serializer) that's XML-compressed.  The ObjectContainer is
		/// part of a SyStem.Xml.Serialization.IXmlSerializable implementation.  The legacy item data object uses a
		/// type converter attribute to map it back to an XmlTextSerializerWrapper resulting in an asymmetric type
		/// converter XML packet.  Finally, the IXmlSerializable implementation wraps the passed XmlNode with outer
		/// and inner elements -- the LegacyItemDataXmlElement represents the inner element that needs to be skipped
		/// for further processing.
		/// 
		/// After all that trudging through the relationships of all the classes and converters, the resulting XML
		/// removes all of the covriant stuff and leaves the "XmlTextSerializer" classes as the XML elements which
		/// match the serialized legacy item data object.
		/// </remarks>
		private IXmlTextSerializable DeserializeLegacyItemData(MemoryStream dataStream)
		{
			using var reader = new XmlTextReader(dataStream);
			reader.XmlResolver = null;
			// Skips the declaration and other non-element nodes up to the outer element.
			while ((reader.NodeType != XmlNodeType.Element) && !reader.EOF)
			{
				reader.Read();
			}
			if (!reader.EOF)
			{
				try
				{
					reader.MoveToElement();
					string startingElement = reader.Name;
					while (!reader.EOF)
					{
						reader.Read();
						// Reaching the end of the outer element means the inner element was not
						// present.
						if ((reader.Name == startingElement) && (reader.NodeType == XmlNodeType.EndElement))
						{
							reader.Read();
							break;
						}

						if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == LegacyItemDataXmlElement))
						{
							// Moves past the inner element start so the serializer begins at the
							// wrapped content.
							reader.Read();
							return XmlTextSerializer.Deserialize(reader);
						}
					}
				}
				catch (Exception e)
				{
					throw new SerializationException(
						$"An error has occurred deserializing a legacy {nameof(IOfficeSystemXmlItem)}", e);
				}
			}

			// Falls through here when the stream has no element or the inner element was not
			// found.
			if (!IsLegacyItemDataOptional)
			{
				throw new SerializationException(
					$"An error has occurred deserializing a legacy {nameof(IOfficeSystemXmlItem)}");
			}

			return null;
		}

		#endregion
	}
}
