/*
 * JSON reply to a password reset request, carrying only error and message strings.
 */
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    internal class PasswordResetResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
