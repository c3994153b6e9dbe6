using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Framework.Components.Xml
{
    /// <summary>
    /// Serializes and Deserializes IXmlTextSerializable compliant objects.
    /// </summary>
    public class XmlTextSerializer
    {
        #region CONSTANT MEMBERS
        private const string SOURCE = "source";
        private const string FILENAME = "filename";
        private const string ASSEMBLY = "Assembly";
        private const string READER = "reader";
        private const string WRITER = "writer";
        private const string STREAM = "stream";
        private const string DOCUMENT = "document";
        private const string SERIALIZE_ERROR = "An error has occurred Serializing an IXmlSerializable object.";
        private const string DESERIALIZE_ERROR = "An error has occurred Deserializing an IXmlTextSerializable object.";
        private const string WRONG_TYPE_ERROR = "An error has occurred Deserializing an IXmlTextSerializable object into an existing instance.";
        #endregion

        #region NON-STATIC MEMBERS
        /// <summary>
        /// Private constructor: every member is static, so the class is never instantiated.
        /// </summary>
        private XmlTextSerializer() { }
        #endregion

        #region SERIALIZATION
        /// <summary>
        /// Serializes an object into a byte array.  Will not serialize
        /// objects are null derived types.
        /// </summary>
        /// <param name="source">Object being serialized.</param>]
        /// <param name="encoding"></param>
        public static byte[] Serialize(IXmlTextSerializable source, Encoding encoding)
        {
            if (source == null)
                throw new ArgumentNullException(SOURCE);

            // SerializationException raised below is rethrown as is; any other exception is
            // wrapped once, so callers only ever see SerializationException.
            try
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new XmlTextWriter(stream, encoding))
                    {
                        writer.WriteStartDocument();
                        Serialize(source, writer);
                        writer.WriteEndDocument();
                        writer.Flush();

                        // ToArray runs after Flush so the buffered end of the document is in the
                        // stream; it copies the bytes, so the array stays valid after the stream
                        // is disposed.
                        return stream.ToArray();
                    }
                }
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializationException(SERIALIZE_ERROR, ex);
            }
        }

        /// <summary>
        /// Serializes an object into a file.  Will not serialize
        /// objects are null derived types.
        /// </summary>
        /// <param name="source">Object being serialized.</param>
        /// <param name="filename">File where the object will be serialized.</param>
        /// <param name="encoding"></param>
        public static void Serialize(IXmlTextSerializable source, string filename, Encoding encoding)
        {
            XmlTextWriter writer = null;

            if (source == null)
                throw new ArgumentNullException(SOURCE);

            if (filename == null)
                throw new ArgumentNullException(FILENAME);

            if (filename == string.Empty)
                throw new ArgumentException(FILENAME);

            try
            {
                // The writer owns the file handle; the finally block closes it on both success and
                // failure.
                writer = new XmlTextWriter(filename, encoding);
                writer.WriteStartDocument();
                Serialize(source, writer);
                writer.WriteEndDocument();
                writer.Flush();
                return;
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializationException(SERIALIZE_ERROR, ex);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Serializes an object into the specified XmlWriter.  Will not serialize
        /// objects are null derived types.
        /// </summary>
        /// <param name="source">Object being serialized.</param>
        /// <param name="writer">XmlWriter that will hold the serialized xml.</param>
        public static void Serialize(IXmlTextSerializable source, XmlWriter writer)
        {
            if (source == null)
                throw new ArgumentNullException(SOURCE);

            if (writer == null)
                throw new ArgumentNullException(WRITER);

            try
            {
                Type type = source.GetType();
                // The root element is named after the type's full name and carries the assembly's
                // simple name, which is the pair Deserialize needs to find the type again.
                writer.WriteStartElement(type.FullName);
                writer.WriteAttributeString(ASSEMBLY, type.Assembly.GetName().Name);
                // Only the source's WriteXml runs inside the root element; the start and end
                // document calls belong to the overloads that create the writer.
                source.WriteXml(writer);
                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                throw new SerializationException(SERIALIZE_ERROR, ex);
            }
        }

        /// <summary>
        /// Serializes an object into the specified Stream.  Will not serialize
        /// objects are null derived types.
        /// </summary>
        /// <param name="source">Object being serialized.</param>
        /// <param name="stream">Stream that will hold the serialized xml.</param>
        /// <param name="encoding"></param>
        public static void Serialize(IXmlTextSerializable source, Stream stream, Encoding encoding)
        {
            long position;
            XmlTextWriter writer = null;

            if (source == null)
                throw new ArgumentNullException(SOURCE);

            if (stream == null)
                throw new ArgumentNullException(STREAM);

            // The starting position is kept so the stream can be rewound, letting a caller read
            // back what was just written.
            position = stream.Position;

            try
            {
                // The writer is not closed here, because closing it would also close the caller's
                // stream.
                writer = new XmlTextWriter(stream, encoding);
                writer.WriteStartDocument();
                Serialize(source, writer);
                writer.WriteEndDocument();
                writer.Flush();
                // Rewinds only on success; if serialization throws, the stream is left wherever
                // writing stopped.
                stream.Seek(position, SeekOrigin.Begin);
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializationException(SERIALIZE_ERROR, ex);
            }
        }
        #endregion

        #region DESERIALIZATION
        /// <summary>
        /// Deserializes a stream back into its IXmlSerializable object.
        /// </summary>
        /// <param name="stream">Stream containing the serialized IXmlTextSerializable object.</param>
        public static IXmlTextSerializable Deserialize(Stream stream)
        {
            return Deserialize(null, stream);
        }

        /// <summary>
        /// Deserializes a stream back into its IXmlSerializable object.
        /// </summary>
        /// <param name="destination">Object being deserialized into.</param>
        /// <param name="stream">Stream containing the serialized IXmlTextSerializable object.</param>
        public static IXmlTextSerializable Deserialize(IXmlTextSerializable destination, Stream stream)
        {
            long position = 0;
            XmlTextReader reader = null;

            if (stream == null)
                throw new ArgumentNullException(STREAM);

            // The position is saved before reading, so the finally block always rewinds the
            // stream, even after a failure.
            position = stream.Position;

            try
            {
                reader = new XmlTextReader(stream);
                // A null resolver stops the reader from fetching external resources such as DTDs
                // or entities named in the input.
                reader.XmlResolver = null;
                return Deserialize(destination, reader);
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializationException(DESERIALIZE_ERROR, ex);
            }
            finally
            {
                stream.Seek(position, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Deserializes an XmlReader back into its IXmlSerializable object.
        /// </summary>
        /// <param name="reader">XmlReader containing the serialized IXmlTextSerializable object.</param>
        public static IXmlTextSerializable Deserialize(XmlReader reader)
        {
            return Deserialize(null, reader);
        }

        /// <summary>
        /// Deserializes an XmlReader back into its IXmlSerializable object.
        /// </summary>
        /// <param name="destination">Object being deserialized into.</param>
        /// <param name="reader">XmlReader contianing the serialized IXmlTextSerializable object.</param>
        public static IXmlTextSerializable Deserialize(IXmlTextSerializable destination, XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(READER);

            // Moves to the next element and stops on the first element or EOF.
            while (reader.NodeType != XmlNodeType.Element && !reader.EOF)
                reader.Read();

            // Empty input or input with no element ends here with a SerializationException.
            if (reader.EOF)
                throw new SerializationException(DESERIALIZE_ERROR);

            // Read the type fullname and assembly attribute values off the current element
            var typeName = reader.Name;

            // An element without the Assembly attribute is rejected before any type lookup.
            if (!reader.MoveToAttribute(ASSEMBLY))
                throw new SerializationException(DESERIALIZE_ERROR);

            var assemblyName = reader.Value;

            try
            {
                // With a type name and assembly name, we can resolve which type we need to create
                Type type = ResolveType(assemblyName, typeName);

                // Only IXmlTextSerializable types may be created or read from the xml
                if (type == null || !typeof(IXmlTextSerializable).IsAssignableFrom(type))
                    throw new SerializationException(DESERIALIZE_ERROR);

                // Jump back to element to begin deserialization
                reader.MoveToElement();

                // If there is no destination object, create one
                if (destination == null)
                {
                    // Passing true to last param to tell ctor to create instance non public, anything that is private still won't
                    // be accessble however.  The current objects used in serialization are public. 
                    destination = (IXmlTextSerializable)Activator.CreateInstance(type, true);
                }
                else if (destination.GetType() != type)
                {
                    // An existing destination must be exactly the resolved type; a base or derived
                    // type is rejected.
                    throw new SerializationException(WRONG_TYPE_ERROR);
                }

                // We got an existing object or created one successfully.  Now Read the xml.
                destination.ReadXml(reader);

                return destination;
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializationException(DESERIALIZE_ERROR, ex);
            }
        }

        /// <summary>
        /// Deserializes an XmlDocument back into its IXmlSerializable object.
        /// </summary>
        /// <param name="document">XmlReader contianing the serialized IXmlTextSerializable object.</param>
        public static IXmlTextSerializable Deserialize(XmlDocument document)
        {
            return Deserialize(null, document);
        }

        /// <summary>
        /// Deserializes an XmlDocument back into its IXmlTextSerializable object.
        /// </summary>
        /// <param name="destination">Object being deserialized into.</param>
        /// <param name="document">XmlReader contianing the serialized IXmlTextSerializable object.</param>
        public static IXmlTextSerializable Deserialize(IXmlTextSerializable destination, XmlDocument document)
        {
            MemoryStream stream = null;
            XmlTextReader reader = null;
            XmlTextWriter writer = null;

            if (document == null)
                throw new ArgumentNullException(DOCUMENT);

            try
            {
                // The document is written to a UTF-8 memory buffer and read back, so it goes
                // through the same reader path as stream and file input.
                stream = new MemoryStream();
                writer = new XmlTextWriter(stream, Encoding.UTF8);
                document.WriteTo(writer);
                writer.Flush();
                // Rewinds to the start, otherwise the reader would begin at the end of the written
                // data.
                stream.Seek(0, SeekOrigin.Begin);
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                return Deserialize(destination, reader);
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializationException(DESERIALIZE_ERROR, ex);
            }
            finally
            {
                // Closed in reverse order of creation; each one is null-checked because creation
                // may have failed partway.
                if (reader != null)
                    reader.Close();

                if (writer != null)
                    writer.Close();

                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Deserializes a file back into its IXmlSerializable object.
        /// </summary>
        /// <param name="filename">File containing the serialized IXmlTextSerializable object.</param>
        public static IXmlTextSerializable Deserialize(string filename)
        {
            return Deserialize(null, filename);
        }

        /// <summary>
        /// Deserializes a file back into its IXmlSerializable object.
        /// </summary>
        /// <param name="destination">Object being deserialized into.</param>
        /// <param name="filename">File containing the serialized IXmlTextSerializable object.</param>
        public static IXmlTextSerializable Deserialize(IXmlTextSerializable destination, string filename)
        {
            XmlTextReader reader = null;

            if (filename == null)
                throw new ArgumentNullException(FILENAME);

            if (filename == string.Empty)
                throw new ArgumentException(FILENAME);

            try
            {
                reader = new XmlTextReader(filename);
                reader.XmlResolver = null;
                return Deserialize(destination, reader);
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializationException(DESERIALIZE_ERROR, ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
        #endregion

        #region TYPE RESOLUTIONS
        public static Type ResolveType(string assemblyName, string typeName)
        {
            // The cache key is the assembly name joined directly to the type name, with no
            // separator.
            lock (_resolutions)
            {
                if (_resolutions.ContainsKey(assemblyName + typeName))
                    return _resolutions[assemblyName + typeName];
            }

            // Search through all currently loaded assemblies looking for type being requested            
            Type type = ResolveTypeViaAssemblySearch(assemblyName, typeName);

            // Add resolution to the cache
            AddTypeResolution(assemblyName, typeName, type);

            return type;
        }

        /// <summary>
        /// The fallback searches run only when Assembly.Load throws. If Load succeeds but the type
        /// is not found, the method goes straight to the final throw.
        /// </summary>
        private static Type ResolveTypeViaAssemblySearch(string assemblyName, string typeName)
        {
            try
            {
                // First look for type via assembly being loaded
                Type type = System.Reflection.Assembly.Load(assemblyName).GetType(typeName);

                if (type != null)
                    return type;
            }
            catch (Exception)
            {
                // Search through all currently loaded assemblies looking for type being requested
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Passing false makes a miss return null instead of throwing, so the search
                    // moves on to the next assembly.
                    Type type = assembly.GetType(typeName, false);

                    if (type != null)
                        return type;
                }

                // Search the directory we are currently running in for Zenrovio compliant assemblies and see if they match
                string execSearchPath = Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName;

                if (Directory.Exists(execSearchPath))
                {
                    foreach (string path in Directory.GetFiles(execSearchPath, "Zenrovio.*.dll"))
                    {
                        try
                        {
                            // Files that fail to load are skipped so one bad file does not stop
                            // the search.
                            Type type = System.Reflection.Assembly.LoadFile(path).GetType(typeName, false);

                            if (type != null)
                                return type;
                        }
                        catch { /* Ignore */ }
                    }
                }
            }

            // At this point we weren't able to find the type.
            throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "Unable to load type {0} from assembly {1}", typeName, assemblyName));
        }

        /// <summary>
        /// Static method to add a type resolution that might not exist.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="typeName"></param>
        /// <param name="type"></param>
        public static void AddTypeResolution(string assemblyName, string typeName, Type type)
        {
            // An existing entry is overwritten, so a caller can replace a resolution already in
            // the cache.
            lock (_resolutions)
            {
                if (_resolutions.ContainsKey(assemblyName + typeName))
                {
                    _resolutions[assemblyName + typeName] = type;
                }
                else
                {
                    _resolutions.Add(assemblyName + typeName, type);
                }
            }
        }
        #endregion

        #region Debugging
        /// <summary>
        /// A plain Dictionary, locked on itself for every access, shared by every caller of ResolveType.
        /// </summary>
        private static Dictionary<string, Type> _resolutions = new Dictionary<string, Type>();

        public static string GetXmlDebugString(byte[] utf8xml)
        {
            var preamble = Encoding.UTF8.GetPreamble();
            // Skips as many leading bytes as the UTF-8 preamble has, assuming the input starts
            // with a BOM; input without one would lose its first 3 bytes.
            var xDocString = System.Xml.Linq.XDocument.Parse(Encoding.UTF8.GetString(utf8xml, preamble.Length, utf8xml.Length - preamble.Length));

            return xDocString.ToString();
        }
        #endregion
    }
}
