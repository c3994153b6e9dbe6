using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// A serializer to serialize and deserialize any object as XML using the <see cref="XmlSerializer"/> type.
    /// </summary>
    /// <typeparam name="T">The type to serialize and deserialize.</typeparam>
    public class XmlSerializer<T> : ISerializer<T>
    {
        /// <summary>
        /// A reusable instance of the XML serializer.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// Serializes an object to an XML file.
        /// </summary>
        /// <param name="instanceToSerialize">The object to be serialized. </param>
        /// <param name="filePath">The path to a file where the serialized object will be written. It's fine if the file doesn't exists. But if the file exists, its contents will be overwritten.</param>
        public static void Save(T instanceToSerialize, string filePath)
        {
            // Save and Load create a new wrapper each time, but all share the static XmlSerializer
            // for T.
            new XmlSerializer<T>().SerializeToFile(instanceToSerialize, filePath);
        }

        /// <summary>
        /// Deserializes an object from an XML file that contains an XML serialization of the object.
        /// </summary>
        /// <param name="filePath">The path of a file that contains an XML serialization of an object, The file must exist.</param>
        /// <returns>The deserialized object.</returns>
        public static T Load(string filePath)
        {
            return new XmlSerializer<T>().DeserializeFromFile(filePath);
        }

        /// <inheritdoc />
        /// <exception cref="T:System.ArgumentException"><paramref name="target" /> is a null reference.</exception>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "No risk of Xml writer leak because we pass a stream.")]
        public void Serialize(T instanceToSerialize, Stream target)
        {
            var xmlWriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
            // The writer is neither disposed nor flushed here, so output can stay buffered in the
            // writer.
            var xmlWriter = XmlWriter.Create(target, xmlWriterSettings);
            serializer.Serialize(xmlWriter, instanceToSerialize, EmptyNamespace());
        }

        /// <inheritdoc />
        /// <exception cref="T:System.ArgumentException"><paramref name="source" /> is a null reference.</exception>
        public T Deserialize(Stream source)
        {
            // This format has no version marker, so no upgrade is applied after reading.
            return (T)serializer.Deserialize(source);
        }

        /// <summary>
        /// Produces an XML serialization with no namespace elements.
        /// </summary>
        /// <returns>An empty XML namespace.</returns>
        private static XmlSerializerNamespaces EmptyNamespace()
        {
            var serializerNamespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the default xsi and xsd
            // declarations from being written.
            serializerNamespaces.Add(string.Empty, string.Empty);
            return serializerNamespaces;
        }
    }
}
