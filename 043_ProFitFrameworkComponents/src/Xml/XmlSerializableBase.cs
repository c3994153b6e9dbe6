/*
 * Shared XML helpers: WriteXml serializes the instance as type T with a fixed namespace prefix,
 * and TryReadXmlBase reads a T back.
 */
using System.Xml;
using System.Xml.Serialization;

namespace ProFit.Framework.Components.Xml {
    public abstract class XmlSerializableBase<T> where T : class {
        public void WriteXml(XmlWriter writer) {
            var serializer = new XmlSerializer(typeof(T));
            var ns = new XmlSerializerNamespaces();
            // ReSharper disable once StringLiteralTypo
            ns.Add("pfsnetui", "uri:hearingvendor.example");
            serializer.Serialize(writer, this, ns);
        }

        /// <summary>
        /// Any exception, or a result that is not a T, gives false with dto set to null.
        /// </summary>
        protected static bool TryReadXmlBase(XmlReader reader, out T dto) {
            try {
                var serializer = new XmlSerializer(typeof(T));
                dto = serializer.Deserialize(reader) as T;
                return dto != null;
            }
            catch
            {
                dto = null;
                return false;
            }
        }
    }
}
