/*
 * Login reply from the Zenrovio authentication API, read by Newtonsoft.Json through the
 * JsonProperty names; GallaVikSSOAuthenticationResponse extends it with GallaVik fields. It
 * carries the cloud tokens, account details and the HIMSA and Noah ES data for single sign-on
 * users.
 */
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    internal class ZenrovioAuthenticationResponse
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("languageCode")]
        public string LanguageCode { get; set; }

        /// <summary>
        /// A bool, so a reply without accountValidated reads as false rather than unknown.
        /// </summary>
        [JsonProperty("accountValidated")]
        public bool AccountValidated { get; set; }

        /// <summary>
        /// Token lifetime in seconds; absent means 0.
        /// </summary>
        [JsonProperty("expiresIn")]
        public int ExpiresIn { get; set; }

        // Zenrovio Authentication API error/message for display to the user.
        // Examples include invalid_credentials, noah_migration_in_progress, and account_lockout
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("himsaToken")]
        public string HimsaToken { get; set; }

        [JsonProperty("himsaIdToken")]
        public string HimsaIdToken { get; set; }

        [JsonProperty("noahUserId")]
        public string NoahUserId { get; set; }

        [JsonProperty("himsaTenantId")]
        public string HimsaTenantId { get; set; }

        [JsonProperty("himsaRefreshToken")]
        public string HimsaRefreshToken { get; set; }

        /// <summary>
        /// The role arrives as a string here, while FirebaseUser keeps NoahEsRole as an enum, so it
        /// must be converted when copied across.
        /// </summary>
        [JsonProperty("noahRoleId")]
        public string NoahRoleId { get; set; }

        [JsonProperty("loginResponseId")]
        public string LoginResponseId { get; set; }

        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty("himsaRegion")]
        public string HimsaRegion { get; set; }
    }
}
