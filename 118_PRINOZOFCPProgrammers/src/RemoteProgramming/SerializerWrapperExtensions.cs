/*
 * Adapts a stream-based serializer wrapper to work with strings by routing the data through an
 * in-memory stream as UTF-8 bytes.
 */
using PRINOZO.Common.Extensions.System;
using System.IO;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    public static class SerializerWrapperExtensions
    {
        public static async Task<string> SerializeToStringAsync(this ISerializerWrapper serializerWrapper, object instanceToSerialize)
        {
            using var stream = new MemoryStream();

            await serializerWrapper.SerializeAsync(stream, instanceToSerialize).ConfigureAwait(false);
            // Writing leaves the position at the end of the stream, so the position is reset
            // before the bytes are read back and decoded as UTF-8.
            return stream.ResetPosition().Utf8ToString();
        }

        public static async Task<object> DeserializeFromStringAsync(this ISerializerWrapper serializerWrapper, string stringToDeserialize, System.Type deserializedType)
        {
            byte[] byteArray = stringToDeserialize.GetUtf8Bytes(true);

            using var stream = new MemoryStream(byteArray);

            return await serializerWrapper.DeserializeAsync(stream, deserializedType).ConfigureAwait(false);
        }
    }
}
