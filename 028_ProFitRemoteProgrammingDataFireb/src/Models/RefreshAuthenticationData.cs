/*
 * JSON reply to a token refresh: the new access token and user ID, or error and message strings,
 * mapped by JsonProperty names.
 */
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    internal class RefreshAuthenticationData
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
