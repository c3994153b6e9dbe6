using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    /// <summary>
    /// The response from exchanging an authorization for a google authentication
    /// </summary>
    internal class ExchangeAuthForGoogleAuthResponse
    {
        /// <summary>
        /// A token lifetime value, in expiresIn form, paired with a flag showing whether the
        /// account was newly created.
        /// </summary>
        [JsonProperty("idToken")]
        public string IdToken { get; set; }

        [JsonProperty("expiresIn")]
        public int ExpiresIn { get; set; }

        [JsonProperty("newUser")]
        public bool NewUser { get; set; }
    }
}
