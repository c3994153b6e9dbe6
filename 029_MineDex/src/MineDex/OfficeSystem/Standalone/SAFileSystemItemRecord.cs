/*
 * Stores one office-system item as an XML .saos file and reads it back. A record comes either from
 * CreateNew, which has no file name until its first Save asks SALibrary for one, or from
 * ReadFromFile, which loads every field at once. Save writes the fields as XML elements, with
 * dates in round-trip "O" form and byte arrays as base64, and Load parses the same elements back.
 * The element names and formats in both methods must therefore stay in step. Save also appends a
 * readable decoded copy of the data, which Load ignores.
 */
using ProFit.OfficeSystem;
using System;
using System.Linq;
using System.Text;
using System.Reflection.Emit;
using System.Xml;
using MineDex.OfficeSystem.RawDataProvider;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.Interfaces;
using System.IO;
using System.Globalization;

namespace MineDex.OfficeSystem.Standalone
{
    internal class SAFileSystemItemRecord : IOfficeSystemItemRecord
    {
        /// <summary>
        /// The full file path and the record's Id; it is null until the first Save fixes it, and
        /// later saves overwrite the same file.
        /// </summary>
        string _Filename;
        /// <summary>
        /// Set on the first Save from ProFitManufacturerInfo, or by Load from the stored
        /// Manufacturer name; Manufacturer and GetManufacturerInfo read it.
        /// </summary>
        IManufacturerInfo _ManufacturerInfo;

        // Factory methods

        internal static SAFileSystemItemRecord ReadFromFile(string filename)
        {
            // Load runs at once, so a missing file or malformed XML throws here rather than at a
            // later property access.
            var item = new SAFileSystemItemRecord(filename);
            item.Load();
            return item;
        }

        internal static IOfficeSystemItemRecord CreateNew(ItemRecordType type)
        {
            // There is no file name yet: Save derives one from SessionTimestamp, Type and
            // Description, so set those before the first Save.
            return new SAFileSystemItemRecord
            {
                Type = type
            };
        }


        /// <summary>
        /// Derives short initials from the user name and falls back to "SAOS" when no name is
        /// available. Traced through the steps: "DOMAIN\abcdefgh" keeps "abcdefgh", which has eight
        /// characters, and gives "ha"; "Ann Lee" gives "AL"; "jsmith" gives "jsmi"; "ab" gives
        /// "ab".
        /// </summary>
        static string GetDefaultUserInitials()
        {
            string user = null;
            // Any exception while reading the user name is ignored and leads to the default
            // initials.
            try
            {
                if (string.IsNullOrEmpty(user))
                    user = Environment.UserName;
            }
            catch
            { }
            if (string.IsNullOrEmpty(user))
                return "SAOS";
            
            // If domain\user, use only the user portion
            var indexOfBackSlash = user.IndexOf('\\');
            // The test is > 0 rather than >= 0, so a name that starts with a backslash keeps it
            // and goes on to the later rules.
            if (indexOfBackSlash > 0)
            {
                user = user.Substring(indexOfBackSlash + 1);
                if (user.Length == 8)
                    return new string(new char[] { user[7], user[0] }); // First initial of first name and first initial of last name;
            }
            if (user.Contains(' '))
                return new string(user.Split(' ').Select(s => s[0]).ToArray());
            return user.Substring(0, Math.Min(user.Length, 4));
        }

        /// <summary>
        /// Private so that records only come from ReadFromFile or CreateNew; a null filename marks
        /// a record that has never been saved.
        /// </summary>
        private SAFileSystemItemRecord(string filename = null)
        {
            _Filename = filename;
        }


        /// <summary>
        /// Writes the whole record and replaces any existing file at the path. Only the first save
        /// fixes the path, CreateDate, UserInitials and manufacturer. LastModifiedDate is refreshed
        /// on every save, so right after the first save CreateDate equals it.
        /// </summary>
        public void Save()
        {
            // The path is computed before _Filename is assigned, so the null check below still
            // detects the first save.
            var filename = _Filename ?? SALibrary.Instance.GetFilenameForItemRecord(this);
            LastModifiedDate = DateTime.UtcNow;
            if (_Filename == null)
            {
                _Filename = filename;
                CreateDate = LastModifiedDate;
                UserInitials = GetDefaultUserInitials();
                _ManufacturerInfo = ManufacturerInfos.Instance.ProFitManufacturerInfo;
            }

            // The using block closes the file even if one of the writes throws.
            using (XmlTextWriter txtWrt = new XmlTextWriter(filename, System.Text.UTF8Encoding.UTF8))
            {
                txtWrt.Formatting = Formatting.Indented;

                txtWrt.WriteStartDocument();

                txtWrt.WriteStartElement("StandaloneAction");

                // ActionGroup holds SessionTimestamp; the "O" format keeps the DateTime kind and
                // full precision, and Load restores both with RoundtripKind.
                WriteXmlValue(txtWrt, "ActionGroup", SessionTimestamp.ToString("O"));
                WriteXmlValue(txtWrt, "CreateDate", CreateDate.ToString("O"));

                WriteXmlValue(txtWrt, "DataTypeCode", Type.ToString());
                WriteXmlValue(txtWrt, "DataTypeFormat", DataTypeFormat.ToString(CultureInfo.InvariantCulture));
                // DataHeader is stored as its short value, and Load rebuilds it from that short.
                WriteXmlValue(txtWrt, "DataTypeFormatExt", DataHeader.ToShort().ToString(CultureInfo.InvariantCulture));
                WriteXmlValue(txtWrt, "Description", Description);
                WriteXmlValue(txtWrt, "LastModifiedDate", LastModifiedDate.ToString("O"));
                // Null strings, such as a missing Description, are left out entirely by
                // WriteXmlValue, and Load reads them back as null.
                WriteXmlValue(txtWrt, "UserInitials", UserInitials);
                WriteXmlValue(txtWrt, "Manufacturer", Manufacturer);
                WriteByteArrayAsXmlValue(txtWrt, "PublicData", PublicData);
                WriteByteArrayAsXmlValue(txtWrt, "PrivateData", PrivateData);
                WriteDecodedPublicAndPrivateData(txtWrt);

                txtWrt.WriteEndElement();

                txtWrt.WriteEndDocument();
            }

        }

        /// <summary>
        /// A null value produces no element at all rather than an empty one, so null stays distinct
        /// from the empty string on reload: an empty string gives an empty element whose InnerText
        /// is "".
        /// </summary>
        static void WriteXmlValue(XmlTextWriter xml, string nodeName, string value)
        {
            if (value != null)
            {
                xml.WriteStartElement(nodeName);
                xml.WriteValue(value);
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the byte length as a Size attribute and the bytes as base64 text; Load reads only
        /// the text. For example, three bytes give Size="3" and four base64 characters.
        /// </summary>
        static void WriteByteArrayAsXmlValue(XmlTextWriter xml, string nodeName, byte[] data)
        {
            if (data != null)
            {
                xml.WriteStartElement(nodeName);
                xml.WriteAttributeString("Size", data.Length.ToString(CultureInfo.InvariantCulture));
                xml.WriteValue(Convert.ToBase64String(data));
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// ActionGroup, CreateDate, DataTypeCode, DataTypeFormat and LastModifiedDate must be
        /// present and well formed, or a parse throws. DataTypeFormatExt, Description, UserInitials
        /// and both data elements may be missing.
        /// </summary>
        void Load()
        {
            var xml = new XmlDocument();
            xml.Load(_Filename);
            // Only direct children of the document are searched, so StandaloneAction must be the
            // root element.
            var mainNode = FindChildNode(xml, "StandaloneAction");
            if (mainNode == null)
                throw new OfficeSystemException("Cannot read SAOS file: " + _Filename);
            SessionTimestamp = DateTime.Parse(GetChildNodeValue(mainNode, "ActionGroup"), null, System.Globalization.DateTimeStyles.RoundtripKind);
            CreateDate = DateTime.Parse(GetChildNodeValue(mainNode, "CreateDate"), null, System.Globalization.DateTimeStyles.RoundtripKind);

            Type = ParseEnum<ItemRecordType>(GetChildNodeValue(mainNode, "DataTypeCode"));
            DataTypeFormat = Int16.Parse(GetChildNodeValue(mainNode, "DataTypeFormat"), CultureInfo.InvariantCulture);
            var ext = GetChildNodeValue(mainNode, "DataTypeFormatExt");
            // Without DataTypeFormatExt, DataHeader is not assigned here.
            if (ext != null)
                DataHeader = new OfficeSystemItemDataHeader(Int16.Parse(ext, CultureInfo.InvariantCulture));
            Description = GetChildNodeValue(mainNode, "Description");
            LastModifiedDate = DateTime.Parse(GetChildNodeValue(mainNode, "LastModifiedDate"), null, System.Globalization.DateTimeStyles.RoundtripKind);
            UserInitials = GetChildNodeValue(mainNode, "UserInitials");
            _ManufacturerInfo = ManufacturerInfos.Instance.GetByManufacturerName(GetChildNodeValue(mainNode, "Manufacturer"));

            var publicData = GetChildNodeValue(mainNode, "PublicData");
            // Missing, empty or whitespace-only text gives null, so a zero-length array saved as
            // an empty base64 element comes back as null.
            PublicData = (string.IsNullOrWhiteSpace(publicData) ? null : Convert.FromBase64String(publicData));
            var privateData = GetChildNodeValue(mainNode, "PrivateData");
            PrivateData = (string.IsNullOrWhiteSpace(privateData) ? null : Convert.FromBase64String(privateData));
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and also accepts numeric strings; an unknown name
        /// throws ArgumentException.
        /// </summary>
        static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        static XmlNode FindChildNode(XmlNode xml, string nodeName)
        {
            // Returns the first direct child whose name matches exactly, or null; deeper
            // descendants are not searched.
            return xml.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => node.Name == nodeName);
        }

        static string GetChildNodeValue(XmlNode xml, string nodeName)
        {
            var node = FindChildNode(xml, nodeName);
            // InnerText joins all text below the node and leaves out attributes, so the Size
            // attribute on the data elements is ignored.
            return node != null ? node.InnerText : null;
        }


        public DateTime SessionTimestamp { get; set; }

        /// <summary>
        /// CreateDate, Type, LastModifiedDate and UserInitials have private setters, and only
        /// CreateNew, Save and Load assign them.
        /// </summary>
        public DateTime CreateDate { get; private set; }

        public ItemRecordType Type { get; private set; }

        public Int16 DataTypeFormat { get; set; }

        public OfficeSystemItemDataHeader DataHeader { get; set; }

        public string Description { get; set; }

        public DateTime LastModifiedDate { get; private set; }

        public byte[] PrivateData { get; set; }

        public byte[] PublicData { get; set; }

        public string UserInitials { get; private set; }

        private string Manufacturer
        {
            get
            {
                // Throws NullReferenceException while _ManufacturerInfo is null; Save sets it
                // before writing, and Load sets it from the file.
                return _ManufacturerInfo.ManufacturerName;
            }
        }

        public IManufacturerInfo GetManufacturerInfo()
        {
            return _ManufacturerInfo;
        }

        /// <summary>
        /// The full file path, which SALibrary.FindItem matches against FileInfo.FullName.
        /// </summary>
        public object Id { get { return _Filename; } }

        public void Delete()
        {
            // File.Delete does not throw when the file is already gone.
            File.Delete(_Filename);
        }

        /// <summary>
        /// Nothing is held open between calls, because Save and Load open and close the file
        /// themselves; the empty method lets callers use records in using blocks.
        /// </summary>
        public void Dispose()
        {
        }

        // This method only exists so the .saos files contain the actual data in a readable format for debugging.
        void WriteDecodedPublicAndPrivateData(XmlTextWriter xml)
        {
            xml.WriteComment("DecodedPublicAndPrivateData is not used by deserialization; it is only here so we can " +
                "see what was actually saved in the session for debugging purposes.");
            xml.WriteStartElement("DecodedPublicAndPrivateData");

            // Fitting and TherapyProtocol public data is read as a device blob, Audiogram public
            // data is shown as UTF-8 text, and the other listed types show only private data. Any
            // unlisted type gets only a comment naming its type.
            switch (Type)
            {
                case ItemRecordType.ModuleSpecificData:
                case ItemRecordType.FittingSession:
                    // Private data of these types is decompressed and copied in as real XML
                    // elements.
                    WritePrivateDataAsNestedXml(xml, DataHeader, PrivateData);
                    break;
                case ItemRecordType.Fitting:
                case ItemRecordType.TherapyProtocol:
                    // Public data is decoded by BlobProvider, and only its serial number and type
                    // name are shown.
                    var publicData = BlobProvider.GetPublicDataFromDeviceBlob(PublicData);
                    xml.WriteStartElement("PublicData");
                    WriteXmlValue(xml, "SerialNumber", publicData.SerialNumber);
                    WriteXmlValue(xml, "TypeName", publicData.TypeName);
                    xml.WriteEndElement();
                    WritePrivateDataAsNestedXml(xml, DataHeader, PrivateData);
                    break;
                case ItemRecordType.Audiogram:
                    xml.WriteStartElement("PublicData");
                    // The public bytes are decoded as UTF-8 text into a CDATA section; a null
                    // array leaves the element empty.
                    if (PublicData != null)
                        xml.WriteCData(UTF8Encoding.UTF8.GetString(PublicData));
                    xml.WriteEndElement();
                    // false makes the decompressed private data appear as CDATA text instead of
                    // being parsed as XML.
                    WritePrivateDataAsNestedXml(xml, DataHeader, PrivateData, false);
                    break;
                case ItemRecordType.Client:
                case ItemRecordType.ClientDetails:
                    WritePrivateDataAsNestedXml(xml, DataHeader, PrivateData, false);
                    break;
                default:
                    xml.WriteComment("Cannot decode public data for data type code: " + Type.ToString());
                    break;
            }

            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes the header's SubType and SerializationVersion, then the data decompressed by
        /// DecompressBZip2 when there is any. isItemSerializationXml is inverted into
        /// writeAsRawCData: true copies the decompressed bytes in as XML nodes, and false embeds
        /// them as CDATA text.
        /// </summary>
        static void WritePrivateDataAsNestedXml(XmlTextWriter xml, OfficeSystemItemDataHeader dataHeader, byte[] data, bool isItemSerializationXml=true)
        {
            xml.WriteStartElement("PrivateData");
            xml.WriteStartElement("OfficeSystemItemDataHeader");
            WriteXmlValue(xml, "SubType", dataHeader.SubType.ToString(CultureInfo.InvariantCulture));
            WriteXmlValue(xml, "SerializationVersion", dataHeader.SerializationVersion.ToString(CultureInfo.InvariantCulture));
            xml.WriteEndElement();
            // Null or empty data still produces a PrivateData element that holds only the header.
            if (data != null && data.Length > 0)
            {
                using (var ms = new MemoryStream(data))
                using (var decompressedData = ms.DecompressBZip2())
                    WriteNestedXml(xml, "Data", decompressedData.ToArray(), !isItemSerializationXml);
            }
            xml.WriteEndElement();
        }

        static void WriteNestedXml(XmlTextWriter xml, string name, byte[] nestedXmlData, bool writeAsRawCData = false)
        {
            // With a null name the content is written without a wrapping element.
            if (name != null)
                xml.WriteStartElement(name);
            if (writeAsRawCData)
            {
                xml.WriteCData(UTF8Encoding.UTF8.GetString(nestedXmlData));
            } 
            else
            {
                using (var ms = new MemoryStream(nestedXmlData))
                using (var xmlreader = XmlReader.Create(ms))
                {
                    // Skips the XML declaration, comments and whitespace before the first element,
                    // because WriteNode copies only the node the reader is on and its subtree.
                    while (xmlreader.NodeType != XmlNodeType.Element)
                        xmlreader.Read();
                    xml.WriteNode(xmlreader, true);
                }
            }            
            if (name != null)
                xml.WriteEndElement();
        }

        public void SetFastView(byte[] fastViewData)
        {
            // Fast view data cannot be stored with this office system; every call throws.
            throw new NotSupportedException("SetFastView is not supported in the Standalone office system.");
        }
    }
}
