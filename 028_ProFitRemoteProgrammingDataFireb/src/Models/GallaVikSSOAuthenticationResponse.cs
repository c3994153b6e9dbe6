using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    /// <summary>
    /// The response received from an GallaVik SSO user attempting negotiation the tokens.
    /// </summary>
    internal class GallaVikSSOAuthenticationResponse : ZenrovioAuthenticationResponse
    {
        /// <summary>
        /// No JsonProperty attribute, so these bind by the default property-name matching.
        /// </summary>
        public string GallaVikUserName {get;set;}
        public string GallaVikToken {get;set;}
    }
}
