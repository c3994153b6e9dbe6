/*
 * Turns the query string of a single sign-on callback into a response object, each kind giving its
 * own redirect path. An error key takes precedence; otherwise both a username and a token are
 * needed for an ok response. A failed sign-in result can also become an error response whose
 * status code is the result's numeric value.
 */
using System.Collections.Specialized;
using System.Globalization;
using ProFit.RemoteProgramming.Enums;

namespace ProFit.RemoteProgramming.Models
{
    public static class GallaVikSSOResponse
    {
        private const string QUERY_PROP_USERNAME = "username";
        private const string QUERY_PROP_TOKEN = "token";
        private const string QUERY_PROP_ERROR = "error";
        private const string QUERY_PROP_STATUSCODE = "statusCode";

        /// <summary>
        /// Values are looked up by the constants above; NameValueCollection returns null for a
        /// missing key.
        /// </summary>
        public static IGallaVikSSOResponse FromQueryString(NameValueCollection queryString)
        {
            if (queryString[QUERY_PROP_ERROR] is not null)
            {
                var error = queryString[QUERY_PROP_ERROR];
                // An error with no statusCode throws NullReferenceException naming that key;
                // int.Parse, using invariant culture, throws on text that is not an integer.
                var statusCode = queryString[QUERY_PROP_STATUSCODE]
                                ?? throw new NullReferenceException(QUERY_PROP_STATUSCODE);
                return new GallaVikSSOResponseError(error, int.Parse(statusCode, CultureInfo.InvariantCulture));
            }

            var username = queryString[QUERY_PROP_USERNAME];
            var token = queryString[QUERY_PROP_TOKEN];
            // A missing username or token gives the error code malformed_response with status code
            // 500, rather than throwing.
            if (username is null || token is null) return new GallaVikSSOResponseError("malformed_response", 500);

            return new GallaVikSSOResponseOk(username, token);
        }

        public static GallaVikSSOResponseError ErrorFromSignInResult(CloudSignInResult cloudSignInResult)
        {
            // Succeeded shares this value, so passing it throws as well.
            if (cloudSignInResult == CloudSignInResult.CloudUserLogInAttemptSuccessful)
                throw new Exception(
                    $"Cannot create a {nameof(GallaVikSSOResponseOk)} from {nameof(CloudSignInResult.CloudUserLogInAttemptSuccessful)}");
            // The status code is the enum's value: PasswordExpired gives 8 and
            // TooManyLoginAttempts gives 7.
            return new GallaVikSSOResponseError("telehear_login_failed", (int)cloudSignInResult);
        }
    }

    public class GallaVikSSOResponseOk : IGallaVikSSOResponse
    {
        public string Username { get; }
        public string Token { get; }

        /// <summary>
        /// The internal constructor keeps creation inside this assembly, as FromQueryString does.
        /// </summary>
        internal GallaVikSSOResponseOk(string username, string token)
        {
            Username = username;
            Token    = token;
        }

        /// <summary>
        /// The ok redirect is a fixed path that carries neither the username nor the token.
        /// </summary>
        public string GetRedirectUrl() =>
            "alreza/sso-redirect/ok";
    }

    public class GallaVikSSOResponseError : IGallaVikSSOResponse
    {
        public string ErrorCode { get; }
        public int StatusCode { get; }

        internal GallaVikSSOResponseError(string errorCode, int statusCode)
        {
            ErrorCode  = errorCode;
            StatusCode = statusCode;
        }

        /// <summary>
        /// The error code is escaped for the query string; the status code is written as an
        /// integer.
        /// </summary>
        public string GetRedirectUrl() =>
            $"alreza/sso-redirect/err?errorCode={Uri.EscapeDataString(ErrorCode)}&statusCode={StatusCode}";
    }
}
