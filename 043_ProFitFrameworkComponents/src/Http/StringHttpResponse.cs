using System.Net;

namespace ProFit.Framework.Components.Http
{
    /// <summary>
    /// String container for a HTTP Response
    /// </summary>
    public class StringHttpResponse : CloudHttpResponse<string>
    {
        /// <summary>
        /// Constructor for creating a <see cref="StringHttpResponse"/> object.
        /// </summary>
        public StringHttpResponse(string data, HttpStatusCode httpStatusCode)
            : base(data, httpStatusCode)
        {
        }
    }
}
