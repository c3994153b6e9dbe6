using System.Net;

namespace ProFit.Framework.Components.Http {
    /// <summary>
    /// Wraps a cloud API result together with the status code that the API reported.
    /// </summary>
    public class CloudHttpResponse<T> {
        /// <summary>
        /// The HTTP Status Code from the API, not necessarily the HttpClient
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; }

        /// <summary>
        /// The data, serialized to T
        /// </summary>
        public T Data { get; }

        /// <summary>
        /// No check is made here, so Data may be null or default whatever the status code.
        /// </summary>
        public CloudHttpResponse(T data, HttpStatusCode httpStatusCode) {
            Data = data;
            HttpStatusCode = httpStatusCode;
        }
    }
}
