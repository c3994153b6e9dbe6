using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using YAXLib;

namespace PRINOZO.Common.Serialization
{
    /// <inheritdoc />
    public class VersionTolerantYaxSerializer<T> : VersionTolerantSerializerBase<T>, IVersionReportingSerializer<T>
    {
        /// <inheritdoc cref="VersionTolerantSerializerBase{T}(IEnumerable{Type})" path="/param"/>
        public VersionTolerantYaxSerializer(IEnumerable<Type> supportedTypes)
            : base(supportedTypes)
        {
        }

        private const string VersionedEntityElementName = "VersionedEntity";

        private const string VersionAttributeName       = "Version";

        /// <inheritdoc />
        public override void Serialize(T instanceToSerialize, Stream target)
        {
            // The target is checked before any work, so a null stream fails before YAXLib runs.
            target.ThrowIfNull(nameof(target));

            var entityType         = instanceToSerialize.GetType();
            var entityVersion      = GetEntityVersion(entityType);

            var yaxSerializer      = new YAXSerializer(entityType);
            var xmlSerialization   = yaxSerializer.Serialize(instanceToSerialize);
            // The XML is wrapped as raw text, so the YAXLib output must be one well-formed
            // element.
            var wrappedXmlEntity = WrapWithVersionElement(xmlSerialization, entityVersion);

            // The wrapped text is parsed again here; a malformed fragment fails at this step,
            // before anything is written.
            PrettyPrintXmlToStream(wrappedXmlEntity, target);
        }

        /// <summary>
        /// Wraps the given entity XML serialization in an entity that identifies the version of the serialized entity.
        /// </summary>
        /// <param name="xmlSerialization">An XML serialization of the entity.</param>
        /// <param name="version">The version of the entity, represented as an integer.</param>
        /// <returns>
        /// The XML serialization wrapped in an entity that identifies the entity version. The result is
        /// <code><![CDATA[<VersionedEntity Version="1.0">object xml serialization here</VersionedEntity>]]></code>
        /// </returns>
        private static string WrapWithVersionElement(string xmlSerialization, int version)
        {
            var versionedEntityBuilder = new StringBuilder();
            var xmlWriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true };
            using (var xmlWriter = XmlWriter.Create(versionedEntityBuilder, xmlWriterSettings))
            {
                xmlWriter.WriteStartElement(VersionedEntityElementName);
                // The version is written with invariant culture and a ".0" minor part, as in the
                // JSON format.
                xmlWriter.WriteAttributeString(VersionAttributeName, version.ToString(CultureInfo.InvariantCulture) + ".0");
                xmlWriter.WriteRaw(xmlSerialization);
                xmlWriter.WriteEndElement();
            }

            return versionedEntityBuilder.ToString();
        }

        private static void PrettyPrintXmlToStream(string xml, Stream target)
        {
            // The parse validates the whole document before indented output is written to the
            // stream.
            var xmlDoc = XElement.Parse(xml);
            var xmlWriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
            using var xmlWriter = XmlWriter.Create(target, xmlWriterSettings);
            xmlDoc.Save(xmlWriter);
        }

        /// <inheritdoc />
        /// <exception cref="InvalidDataException">Cannot deserialize the object because this version of the software does not support the version of the serialized object.</exception>
        /// <exception cref="InvalidDataException">Cannot deserialize the object because the source is not in the correct format.</exception>
        public override T Deserialize(Stream source)
        {
            source.ThrowIfNull(nameof(source));

            var versionedEntityElement = GetVersionedEntityElement(source);
            var majorVersionNumber = GetMajorVersionNumber(versionedEntityElement);
            var entityType = GetTypeAssociatedWithVersion(majorVersionNumber);

            // The wrapper must hold exactly one child element, the entity; any other count is
            // treated as a format error.
            var versionChildren = versionedEntityElement.Elements().ToArray();
            ThrowInvalidFormatException(versionChildren.Length != 1);

            var entityXml = versionChildren[0].ToString();
            var yaxSerializer = new YAXSerializer(entityType);
            var entity = yaxSerializer.Deserialize(entityXml);

            return UpgradeToLatestEntity(entity, majorVersionNumber);
        }

        /// <inheritdoc />
        /// <exception cref="InvalidDataException">The source was not an object serialization.</exception>
        public Version GetVersion(Stream serialization)
        {
            serialization.ThrowIfNull(nameof(serialization));

            // The minor version is always reported as 0, whatever the stored attribute says.
            return new Version(GetMajorVersionNumber(GetVersionedEntityElement(serialization)), 0);
        }

        private static XElement GetVersionedEntityElement(Stream source)
        {
            // Returns null when the root is not VersionedEntity; the caller then reports a format
            // error through the attribute check.
            return XDocument.Load(source).XPathSelectElement($"/{VersionTolerantYaxSerializer<T>.VersionedEntityElementName}");
        }

        private static int GetMajorVersionNumber(XElement versionedEntityElement)
        {
            // A null element and a missing attribute are both reported as the same format error.
            var entityVersionString = versionedEntityElement?.Attribute(VersionTolerantYaxSerializer<T>.VersionAttributeName)?.Value;
            ThrowInvalidFormatException(entityVersionString == null);

            return GetMajorVersionNumber(entityVersionString!);
        }
    }
}
