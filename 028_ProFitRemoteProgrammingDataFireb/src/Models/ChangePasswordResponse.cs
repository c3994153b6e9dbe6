/*
 * Holds the JSON reply to a password change, which Newtonsoft.Json fills through the JsonProperty
 * names: new tokens and the user ID, plus error, message and minimum-length fields.
 */
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    internal class ChangePasswordResponse
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// ExpiresIn and MinimumLength are ints, so a reply that omits them reads as 0.
        /// </summary>
        [JsonProperty("expiresIn")]
        public int ExpiresIn { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("minimumLength")]
        public int MinimumLength { get; set; }
    }
}
