using System;
using System.IO;
using System.Threading.Tasks;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// Downloads content over HTTP.
    /// </summary>
    public interface IHttpClient : IDisposable
    {
        Task<Stream> GetStreamAsync(string requestUri);
    }
}
