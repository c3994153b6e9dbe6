using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data.Enums;
using System.Net;

namespace ProFit.RemoteProgramming.Data.CloudResponses
{
    /// <summary>
    /// Refresh outcome, with the status enum as the payload.
    /// </summary>
    public class RefreshAuthenticationResponse : CloudHttpResponse<RefreshAuthenticationStatus>
    {
        /// <summary>
        /// Response when calling refresh authentication.
        /// </summary>
        /// <param name="refreshAuthenticationStatus">Enum for HTTP specific status.</param>
        /// <param name="httpStatusCode">HTTP response status code.</param>
        /// <param name="authenticationToken">Servce access token string.</param>
        /// <param name="error">Enum error string.</param>
        /// <param name="message">Response message string.</param>
        public RefreshAuthenticationResponse(RefreshAuthenticationStatus refreshAuthenticationStatus, HttpStatusCode httpStatusCode, string authenticationToken, string error, string message) : base(refreshAuthenticationStatus, httpStatusCode)
        {
            // The token and the error text are passed through unchanged.
            AuthenticationToken = authenticationToken;
            Error = error;
            Message = message;
        }

        public string AuthenticationToken { get; set; }

        public string Error { get; set; }

        public string Message { get; set; }
    }
}
