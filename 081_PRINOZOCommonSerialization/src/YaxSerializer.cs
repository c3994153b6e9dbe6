using System.IO;
using System.Text;
using YAXLib;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// Serializes <typeparamref name="T"/> as XML through YAXLib, by the YAXLib attributes on the type,
    /// without a version marker.
    /// </summary>
    /// <typeparam name="T">The type to serialize and deserialize.</typeparam>
    public class YaxSerializer<T> : ISerializer<T>
    {
        /// <inheritdoc />
        public void Serialize(T instanceToSerialize, Stream target)
        {
            var xml = new YAXSerializer(typeof(T)).Serialize(instanceToSerialize);
            using var writer = new StreamWriter(target, new UTF8Encoding(false), 1024, leaveOpen: true);
            writer.Write(xml);
        }

        /// <inheritdoc />
        public T Deserialize(Stream source)
        {
            using var reader = new StreamReader(source, Encoding.UTF8, true, 1024, leaveOpen: true);
            return (T)new YAXSerializer(typeof(T)).Deserialize(reader.ReadToEnd());
        }
    }
}
