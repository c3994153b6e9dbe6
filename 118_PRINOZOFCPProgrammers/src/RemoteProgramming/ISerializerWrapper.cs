using System;
using System.IO;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// Writes objects to streams and reads them back in one serialization format.
    /// </summary>
    public interface ISerializerWrapper
    {
        Task SerializeAsync(Stream target, object o);

        Task<object> DeserializeAsync(Stream source, Type objectType);
    }
}
