/*
 * Stores one action as an XML file on disk and reads it back, carrying the dates, data type,
 * description, initials, manufacturer and the public and private byte blobs. ReadFromFile builds a
 * wrapper and fills it through Load, and CreateNew builds one with fresh defaults and copies them
 * onto the given item. Save writes the current properties, then a decoded view of the blobs, and
 * replaces the file. Load understands two layouts: one keyed by a StandaloneAction root, and an
 * older one keyed by ActionInfo whose Token, Info and Item parts are repacked into a BinaryData
 * before the properties are filled.
 */
using ProFit.OfficeSystem;
using ProFit.Framework.Components.Xml;
using ProFit.OfficeSystem.Interfaces;
using MineDex.OfficeSystem.Noah3Compatibility;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;

namespace MineDex.OfficeSystem.Standalone
{
    class ActionWrapper : IActionWrapper
    {
        /// <summary>
        /// Used for every nested XML buffer built here, so the bytes stored in BinaryData and the
        /// bytes fed to WriteNestedXml carry no byte-order mark.
        /// </summary>
        private static Encoding UTF8_WithoutByteOrderMark = new UTF8Encoding(false);

        /// <summary>
        /// Path of the backing file; it is also what OriginalAction and OriginalActionId return,
        /// and what Save, Load and Delete act on.
        /// </summary>
        private readonly string _Filename;
        private IManufacturerInfo _ManufacturerInfo;

        /// <summary>
        /// Any exception from Load, such as an unreadable file or an unknown root element,
        /// propagates to the caller and no wrapper is returned.
        /// </summary>
        internal static IActionWrapper ReadFromFile(string filename)
        {
            var actionWrapper = new ActionWrapper(filename);
            actionWrapper.Load();
            return actionWrapper;
        }

        /// <summary>
        /// Nothing is written to disk here; the file at the library-chosen name only appears on the
        /// first Save.
        /// </summary>
        internal static IActionWrapper CreateNew(OfficeSystemItem item)
        {
            var actionWrapper = new ActionWrapper(SALibrary.Instance.GetFilenameForItem(item));
            actionWrapper.UserInitials = GetDefaultUserInitials();
            actionWrapper._ManufacturerInfo = ManufacturerInfos.Instance.MineDexManufacturerInfo;
            actionWrapper.CreateDate = DateTime.Now;
            // Both dates start as the same instant; Save replaces LastModifiedDate with the time
            // of each save.
            actionWrapper.LastModifiedDate = actionWrapper.CreateDate;
            item.SetCreateDate(actionWrapper.CreateDate);
            item.SetLastModifiedDate(actionWrapper.LastModifiedDate);
            item.SetUserInitials(actionWrapper.UserInitials);
            return actionWrapper;
        }

        /// <summary>
        /// Derives short initials from the login name, using "SAOS" when no name is available.
        /// </summary>
        private static string GetDefaultUserInitials()
        {
            string userName = null;
            try
            {
                if (String.IsNullOrEmpty(userName))
                {
                    userName = Environment.UserName;
                }
            }
            catch
            { }

            if (String.IsNullOrEmpty(userName))
            {
                return "SAOS";
            }

            // A backslash at position 0 gives an index of 0, which fails the test, so the name is
            // then kept whole.
            int backslashIndex = userName.IndexOf('\\');
            if (backslashIndex > 0)
            {
                // strip domain name from user name
                userName = userName.Substring(backslashIndex + 1);

                // An 8-character name yields its last and first letters, e.g. "CORP\abcdefgh"
                // gives "ha"; other lengths fall through to the rules below with the domain
                // already removed.
                if (userName.Length == 8)
                {
                    return new String(new char[] { userName[7], userName[0] });
                }
            }

            if (userName.Contains(' '))
            {
                //   e.g. John Bartender => JB
                return new String(userName.Split(' ').Select(s => s[0]).ToArray());
            }

            //   e.g. Guest => Gues
            return userName.Substring(0, Math.Min(userName.Length, 4));
        }

        /// <summary>
        /// Non-null defaults make Save write empty Description and UserInitials elements and
        /// zero-size blobs instead of omitting them.
        /// </summary>
        private ActionWrapper(string filename)
        {
            _Filename              = filename;
            this.Description       = String.Empty;
            this.PrivateData       = new byte[0];
            this.PublicData        = new byte[0];
            this.UserInitials      = String.Empty;
        }

        /// <summary>
        /// The document is built in memory first, so if any step throws, including the decoding of
        /// the blobs, the existing file on disk is left untouched.
        /// </summary>
        internal void Save()
        {
            this.LastModifiedDate = DateTime.Now;

            var buffer = new MemoryStream();
            using (var xml = new XmlTextWriter(buffer, Encoding.UTF8))
            {
                xml.Formatting = Formatting.Indented;
                xml.WriteStartDocument();
                xml.WriteStartElement("StandaloneAction");

                // Dates and numbers use the invariant culture so that Load, which parses with the
                // same culture, reads back exactly what was written.
                WriteXmlValue(xml, "ActionGroup", this.ActionGroup.ToString(CultureInfo.InvariantCulture));
                WriteXmlValue(xml, "CreateDate", this.CreateDate.ToString(CultureInfo.InvariantCulture));
                WriteXmlValue(xml, "DataTypeCode", this.DataTypeCode.ToString());
                WriteXmlValue(xml, "DataTypeFormat", this.DataTypeFormat.ToString(CultureInfo.InvariantCulture));
                WriteXmlValue(xml, "Description", this.Description);
                WriteXmlValue(xml, "LastModifiedDate", this.LastModifiedDate.ToString(CultureInfo.InvariantCulture));
                WriteXmlValue(xml, "UserInitials", this.UserInitials);
                WriteXmlValue(xml, "Manufacturer", this.Manufacturer);
                WriteByteArrayAsXmlValue(xml, "PublicData", this.PublicData);
                WriteByteArrayAsXmlValue(xml, "PrivateData", this.PrivateData);

                // Appended after the fields Load reads; Load never looks at this element.
                WriteDecodedPublicAndPrivateData(xml);

                xml.WriteEndElement();
                xml.WriteEndDocument();
            }
            // The buffer is read after the using block, once the writer has ended the document and
            // flushed it.
            File.WriteAllBytes(_Filename, buffer.ToArray());
        }

        /// <summary>
        /// A null value writes no element at all, so on the next Load that field comes back as
        /// null.
        /// </summary>
        private static void WriteXmlValue(XmlTextWriter xml, string nodeName, string value)
        {
            if(value != null)
            {
                xml.WriteStartElement(nodeName);
                xml.WriteValue(value);
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// The Size attribute records the byte count next to the Base64 text; Load ignores it and
        /// decodes only the text.
        /// </summary>
        private static void WriteByteArrayAsXmlValue(XmlTextWriter xml, string nodeName, byte[] data)
        {
            if (data != null)
            {
                xml.WriteStartElement(nodeName);
                xml.WriteAttributeString("Size", data.Length.ToString(CultureInfo.InvariantCulture));
                xml.WriteValue(Convert.ToBase64String(data));
                xml.WriteEndElement();
            }
        }

        public DateTime ActionGroup { get; set; }
        public DateTime CreateDate { get; set; }
        public Noah3DataTypeCode DataTypeCode { get; set; }
        public short DataTypeFormat { get; set; }
        public string Description { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public byte[] PrivateData { get; set; }
        public byte[] PublicData { get; set; }
        public string UserInitials { get; private set; }
        private string Manufacturer
        {
            get { return _ManufacturerInfo.ManufacturerName; }
        }
        public IManufacturerInfo GetManufacturerInfo()
        {
            return _ManufacturerInfo;
        }

        public object OriginalAction
        {
            get { return _Filename; }
        }
        public object OriginalActionId
        {
            get { return _Filename; }
        }

        public void Delete()
        {
            File.Delete(_Filename);
        }

        /// <summary>
        /// Picks the layout from the first top-level child: StandaloneAction, then ActionInfo, and
        /// otherwise throws OfficeSystemException.
        /// </summary>
        private void Load()
        {
            var doc = new XmlDocument();
            doc.Load(_Filename);

            var root = FindChildNode(doc, "StandaloneAction");
            if (root != null)
            {
                // The required fields are parsed unconditionally, so a missing element reaches
                // DateTime.Parse, short.Parse or Convert.FromBase64String as null and fails there.
                this.CreateDate       = DateTime.Parse(GetChildNodeValue(root, "CreateDate"), CultureInfo.InvariantCulture);
                this.DataTypeCode     = ParseEnum<Noah3DataTypeCode>(GetChildNodeValue(root, "DataTypeCode"));
                this.DataTypeFormat   = short.Parse(GetChildNodeValue(root, "DataTypeFormat"), CultureInfo.InvariantCulture);
                this.Description      = GetChildNodeValue(root, "Description");
                this.LastModifiedDate = DateTime.Parse(GetChildNodeValue(root, "LastModifiedDate"), CultureInfo.InvariantCulture);
                this.UserInitials     = GetChildNodeValue(root, "UserInitials");
                this._ManufacturerInfo = ManufacturerInfos.Instance.GetByManufacturerName(GetChildNodeValue(root, "Manufacturer"));
                this.PublicData = Convert.FromBase64String(GetChildNodeValue(root, "PublicData"));
                this.PrivateData = Convert.FromBase64String(GetChildNodeValue(root, "PrivateData"));

                // ActionGroup is the only optional field; when it is absent or empty the property
                // keeps its default DateTime value.
                var actionGroup = GetChildNodeValue(root, "ActionGroup");
                if (!String.IsNullOrEmpty(actionGroup))
                {
                    this.ActionGroup      = DateTime.Parse(actionGroup, CultureInfo.InvariantCulture);
                }
            }
            else if ((root = FindChildNode(doc, "ActionInfo")) != null)
            {
                // treat it as a .saos in the old format

                this.LastModifiedDate = new FileInfo(_Filename).LastWriteTime;

                // The older layout stores no initials or manufacturer, so the same defaults as
                // CreateNew are used.
                this.UserInitials = GetDefaultUserInitials();
                this._ManufacturerInfo = ManufacturerInfos.Instance.MineDexManufacturerInfo;

                var tokenNode = FindChildNode(root, "Token");
                var token = DeserializeObjectFromChildNode<OfficeSystemToken>(tokenNode);

                this.CreateDate = token.CreateDate;

                var infoNode = FindChildNode(root, "Info");
                var info = DeserializeObjectFromChildNode<OfficeSystemInfo>(infoNode);

                this.Description = info.Description;

                // Rebuilds the BinaryData shape used elsewhere: Info holds an ActionInfo document
                // with the Token and Info parts, and Item holds the compressed Item XML.
                var bd = new BinaryData();

                using (var infoStream = new MemoryStream())
                {
                    using (var infoOut = new XmlTextWriter(infoStream, UTF8_WithoutByteOrderMark))
                    {
                        infoOut.WriteStartDocument();
                        infoOut.WriteStartElement("ActionInfo");
                        WriteNestedXml(infoOut, "Token", tokenNode.InnerXml);
                        WriteNestedXml(infoOut, "Info", infoNode.InnerXml);
                        infoOut.WriteEndElement();
                        infoOut.WriteEndDocument();
                        infoOut.Flush();

                        // Taken after Flush and before the writer is disposed, so the array holds
                        // the complete document.
                        bd.Info = infoStream.ToArray();
                    }
                }

                using (var itemStream = new MemoryStream())
                {
                    using (var itemOut = new XmlTextWriter(itemStream, UTF8_WithoutByteOrderMark))
                    {
                        itemOut.WriteStartDocument();
                        var itemNode = FindChildNode(root, "Item");
                        // A null name copies the first element of the Item content as the document
                        // root, with no wrapping element.
                        WriteNestedXml(itemOut, null, itemNode.InnerXml);
                        itemOut.WriteEndDocument();
                        itemOut.Flush();

                        using (var zip = OfficeSystemLibrary.CompressStream(itemStream, "Item", true))
                        {
                            bd.Item = zip.ToArray();
                        }
                    }
                }

                // The parsed info and the rebuilt binary data are handed on here to fill the
                // remaining properties.
                NoahSerializer.PopulateActionProperties(this, info, bd, null);
            }
            else
            {
                throw new OfficeSystemException("Cannot read SAOS file: " + _Filename);
            }
        }

        /// <summary>
        /// Selects the first child element whose Assembly attribute and element name resolve to T,
        /// and deserializes that node.
        /// </summary>
        private static T DeserializeObjectFromChildNode<T>(XmlNode parentXml)
        {
            return (T)XmlTextSerializer.Deserialize(new XmlNodeReader(parentXml.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => typeof(T).Equals(GetTypeOfSerializedObject(node)))));
        }

        /// <summary>
        /// Nodes with no Assembly attribute give null, so they never match in
        /// DeserializeObjectFromChildNode.
        /// </summary>
        private static Type GetTypeOfSerializedObject(XmlNode node)
        {
            if(node.Attributes["Assembly"] != null)
            {
                return XmlTextSerializer.ResolveType(node.Attributes["Assembly"].Value, node.Name);
            }

            return null;
        }

        /// <summary>
        /// Uses the case-sensitive Enum.Parse overload, so the text must match the name written by
        /// Save's DataTypeCode.ToString().
        /// </summary>
        private static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// Only direct children are searched, and the first with a matching name wins when names
        /// repeat.
        /// </summary>
        private static XmlNode FindChildNode(XmlNode xml, string nodeName)
        {
            return xml.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => node.Name == nodeName);
        }

        /// <summary>
        /// Returns the concatenated text of the whole child subtree, or null when the child is
        /// missing.
        /// </summary>
        private static string GetChildNodeValue(XmlNode xml, string nodeName)
        {
            XmlNode child = FindChildNode(xml, nodeName);
            if(child != null)
            {
                return child.InnerText;
            }

            return null;
        }

        public void AddReferencedAction(IActionWrapper action)
        {
            // unsupported
        }

        public void Dispose()
        {
            // do nothing
        }

        /// <summary>
        /// Writes a readable copy of the blobs next to the stored fields; the comments written into
        /// the file explain how it can be turned into the older layout.
        /// </summary>
        private void WriteDecodedPublicAndPrivateData(XmlTextWriter xml)
        {
            xml.WriteComment("DecodedPublicAndPrivateData is not used by deserialization; it is only here so we can see what was actually saved in the session.");
            xml.WriteComment("If you want to modify the data and retrieve it, you need to make this a legacy-format SAOS.");
            xml.WriteComment("Move the PrivateData\\Item node below into the PrivateData\\Info\\ActionInfo node (so it's next to Token and Info).");
            xml.WriteComment("Then make the PrivateData\\Info\\ActionInfo node the root element of the XML document.");
            xml.WriteStartElement("DecodedPublicAndPrivateData");

            switch (this.DataTypeCode)
            {
                // For these types the private data is extracted from the public data blob, not
                // from the PrivateData property.
                case Noah3DataTypeCode.DataTypeInfoHA:
                case Noah3DataTypeCode.DataTypeDemoHA:
                    {
                        byte[] privateDataAsSerializedBinaryData = MineDexOfficeSystemRawDataProvider.BlobProvider.CrackOpenFittingBlobToGetPrivateData(this.PublicData);
                        DecodeBinaryDataAndWriteAsNestedXml(xml, privateDataAsSerializedBinaryData);

                        break;
                    }

                // For these types the public blob yields a serial number and type name, and the
                // PrivateData property itself is the serialized BinaryData.
                case Noah3DataTypeCode.DataTypeDigitalHA:
                case Noah3DataTypeCode.DataTypeProgramming3G:
                    {
                        var publicData = MineDexOfficeSystemRawDataProvider.BlobProvider.GetPublicDataFromDeviceBlob(this.PublicData);

                        xml.WriteStartElement("PublicData");
                        WriteXmlValue(xml, "SerialNumber", publicData.SerialNumber);
                        WriteXmlValue(xml, "TypeName", publicData.TypeName);
                        xml.WriteEndElement();


                        DecodeBinaryDataAndWriteAsNestedXml(xml, this.PrivateData);

                        break;
                    }

                // Because Save calls this before writing, a wrapper with any other data type code
                // cannot be saved.
                default:
                    throw new InvalidOperationException("Cannot decode public data for data type code: " + this.DataTypeCode.ToString());
            }

            xml.WriteEndElement();
        }

        /// <summary>
        /// Expects a BinaryData serialized with BinaryFormatter: Info is XML, and Item is a stream
        /// compressed under the entry name "Item", matching what Load builds for the older layout.
        /// </summary>
        private static void DecodeBinaryDataAndWriteAsNestedXml(XmlTextWriter xml, byte[] serializedBinaryData)
        {
            xml.WriteStartElement("PrivateData");

            using (var serializedBinaryDataStream = new MemoryStream(serializedBinaryData))
            {
                var formatter = new BinaryFormatter();
                // The binder restricts which types deserialization can create; any other type
                // stops it with a SerializationException.
                formatter.Binder = new BinaryDataBinder();
                var binaryData = (BinaryData)formatter.Deserialize(serializedBinaryDataStream);
                WriteNestedXml(xml, "Info", binaryData.Info);

                using (var compressedItemStream = new MemoryStream(binaryData.Item))
                {
                    using (var decompressedItemStream = OfficeSystemLibrary.ExpandStream(compressedItemStream, "Item"))
                    {
                        WriteNestedXml(xml, "Item", decompressedItemStream.ToArray());
                    }
                }
            }

            xml.WriteEndElement();
        }

        private sealed class BinaryDataBinder : SerializationBinder
        {
            /// <summary>
            /// BinaryData is matched by full type name whatever assembly is recorded; otherwise
            /// only primitives, string, byte[] and DateTime resolved from the recorded assembly are
            /// allowed.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type binaryDataType = typeof(BinaryData);
                if (typeName == binaryDataType.FullName)
                {
                    return binaryDataType;
                }

                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && (type.IsPrimitive || type == typeof(string) || type == typeof(byte[]) || type == typeof(DateTime)))
                {
                    return type;
                }

                throw new SerializationException("Unexpected type in binary data: " + typeName);
            }
        }

        /// <summary>
        /// Encodes the string as UTF-8 without a byte-order mark so it can be parsed by the
        /// byte-array overload.
        /// </summary>
        private static void WriteNestedXml(XmlTextWriter xml, string name, string nestedXmlString)
        {
            WriteNestedXml(xml, name, UTF8_WithoutByteOrderMark.GetBytes(nestedXmlString));
        }

        /// <summary>
        /// Wraps the copied content in an element called name unless name is null.
        /// </summary>
        private static void WriteNestedXml(XmlTextWriter xml, string name, byte[] nestedXmlData)
        {
            if (name != null)
            {
                xml.WriteStartElement(name);
            }
            using (var infoStream = new MemoryStream(nestedXmlData))
            {
                using (var reader = XmlReader.Create(infoStream))
                {
                    // Skips the declaration, whitespace and comments so that WriteNode starts at
                    // the root element.
                    while (reader.NodeType != XmlNodeType.Element)
                    {
                        reader.Read();
                    }

                    // Copies the root element with its whole subtree, including default
                    // attributes, into the outer writer.
                    xml.WriteNode(reader, true);
                }
            }
            if (name != null)
            {
                xml.WriteEndElement();
            }
        }

        public void SetFastView(byte[] fastViewData)
        {
            throw new NotSupportedException("SetFastView is not supported in the Standalone office system.");
        }
    }
}
