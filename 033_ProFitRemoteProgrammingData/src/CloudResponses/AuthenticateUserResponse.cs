/*
 * Wraps a sign-in result together with its HTTP status code: either a user with Error set to None,
 * or an error code with a null user.
 */
using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Interfaces;
using System.Net;

namespace ProFit.RemoteProgramming.Data.CloudResponses
{
    public class AuthenticateUserResponse : CloudHttpResponse<ICloudUser>
    {
        public AuthenticateUserError Error { get; }

        public AuthenticateUserResponse(ICloudUser user, HttpStatusCode httpStatusCode) : base(user, httpStatusCode)
        {
            Error = AuthenticateUserError.None;
        }

        /// <summary>
        /// The error path passes null to the base, so no user comes with a failure.
        /// </summary>
        public AuthenticateUserResponse(AuthenticateUserError error, HttpStatusCode httpStatusCode) : base(null, httpStatusCode)
        {
            Error = error;
        }
    }
}
