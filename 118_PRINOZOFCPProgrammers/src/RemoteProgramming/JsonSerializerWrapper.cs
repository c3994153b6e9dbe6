/*
 * Serializes objects to streams and deserializes them from streams as JSON through one Newtonsoft
 * serializer. The constructor is private, so callers share the instance exposed by the Common
 * property.
 */
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// Json implementation of ISerializerWrapper
    /// </summary>
    public class JsonSerializerWrapper : ISerializerWrapper
    {
        JsonSerializer _jsonSerializer;

        private static JsonSerializerWrapper _common;
        public static JsonSerializerWrapper Common
        {
            get
            {
                return ThreadSafe.LazyInit(ref _common, () => new JsonSerializerWrapper());
            }
        }

        private JsonSerializerWrapper()
        {
            this._jsonSerializer = JsonSerializer.Create();
            this._jsonSerializer.StringEscapeHandling = StringEscapeHandling.EscapeNonAscii;
        }

        public async Task SerializeAsync(Stream target, object o)
        {
            // The encoding writes a byte order mark and throws on invalid characters. The writer
            // is not disposed, so the target stream stays open for the caller.
            StreamWriter sw = new StreamWriter(target,new UTF8Encoding(true, true));
            // Serializing by the runtime type of o writes the members of the derived type; a null
            // o throws at GetType.
            this._jsonSerializer.Serialize(sw, o, o.GetType());
            await sw.FlushAsync().ConfigureAwait(false);
            return;
        }

        public async Task<object> DeserializeAsync(Stream source, Type objectType)
        {
            // Runs the synchronous JSON read on the thread pool so the awaiting caller is not
            // blocked.
            return await Task.Run(() =>
            {
                StreamReader sr = new StreamReader(source);
                return this._jsonSerializer.Deserialize(sr, objectType);
            }).ConfigureAwait(false);
        }
    }
}
