/*
 * Lets stream-based serialization produce and read strings and byte arrays. Each method wraps the
 * data in a MemoryStream, lets the object serialize or deserialize itself with the given strategy,
 * and disposes the stream when done. Strings are carried as UTF-8.
 */
using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public static class SerializableExtensions
    {
        public static string SerializeToString(this ISerializable serializable, ISerializationStrategy serializationStrategy)
        {
            using (var stream = new MemoryStream())
            {
                serializable.Serialize(stream, serializationStrategy);

                // Serializing leaves the position at the end of the stream, so it is rewound
                // before the text is read back.
                return stream.ResetPosition().Utf8ToString();
            }
        }

        public static void DeserializeFromString(this ISerializable serializable, string stringToDeserialize, ISerializationStrategy serializationStrategy)
        {
            using (var stream = new MemoryStream(stringToDeserialize.GetUtf8Bytes(true)))
            {
                serializable.Deserialize(stream, serializationStrategy);
            }
        }

        public static byte[] SerializeToBytes(this ISerializable serializable, ISerializationStrategy serializationStrategy)
        {
            using (var stream = new MemoryStream())
            {
                serializable.Serialize(stream, serializationStrategy);

                // ToArray copies the whole buffer whatever the position, so no rewind is needed
                // here.
                return stream.ToArray();
            }
        }

        public static void DeserializeFromBytes(this ISerializable serializable, byte[] bytesToDeserialize, ISerializationStrategy serializationStrategy)
        {
            using (var stream = new MemoryStream(bytesToDeserialize))
            {
                serializable.Deserialize(stream, serializationStrategy);
            }
        }
    }
}
