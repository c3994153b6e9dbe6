using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    /// <summary>
    /// The response from a login attempt containing the token associated to the User.
    /// </summary>
    internal class CloudCoreApiAccessToken
    {
        /// <summary>
        /// The token associated to the user account. Used for any subsequent requests made to the :Security.Access module.
        /// Token gets passed in via Authorization header on the request.
        /// </summary>
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
