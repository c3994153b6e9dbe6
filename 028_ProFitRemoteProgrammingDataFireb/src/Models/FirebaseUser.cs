/*
 * Holds a signed-in user's session: tokens for the cloud service, HIMSA, Noah ES and GallaVik,
 * plus profile data and the time the session expires. One constructor gives a blank,
 * unauthenticated user; the other builds an authenticated user from login data and sets the expiry
 * through SetExpirationTime, which caps it at 900 seconds from now.
 */
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Interfaces;
using System;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    /// <summary>
    /// Signed-in user state, covering cloud, HIMSA, Noah ES and GallaVik credentials.
    /// </summary>
    [Serializable]
    public class FirebaseUser : ICloudUser
    {
        /// <summary>
        /// Upper bound in seconds on the lifetime that SetExpirationTime accepts.
        /// </summary>
        private readonly int _maximumSecondsToExpiration = 900;

        public FirebaseUser()
        {
            AuthenticationStatus = CloudAuthenticationStatus.NotAuthenticated;
            // Expiry starts at the current time, so a blank user never has an expiry in the
            // future.
            ExpirationDateTime = DateTime.UtcNow;
            UserID = String.Empty;
            AccountVerified = null;
        }

        /// <summary>
        /// Marks the user Successful and leaves AccountVerified null; the other credentials stay
        /// unset until assigned.
        /// </summary>
        public FirebaseUser(string userID, string authToken, string refreshToken, int expirationInSeconds, string name)
        {
            UserID = userID;
            AuthenticationRefreshToken = refreshToken;
            FirebaseAuthenticationToken = authToken;
            Name = name;
            AuthenticationStatus = CloudAuthenticationStatus.Successful;
            AccountVerified = null;
            SetExpirationTime(expirationInSeconds);
        }

        public DateTime ExpirationDateTime { get; set; }
        public CloudAuthenticationStatus AuthenticationStatus { get; set; }
        public string FirebaseAuthenticationToken { get; set; }
        public string AuthenticationRefreshToken { get; set; }
        public string HimsaRefreshToken { get; set; }
        public string HimsaToken { get; set; }
        public string HimsaIdToken { get; set; }
        public string UserID { get; set; }
        public ICloudAudiologist Audiologist { get; set; }
        public string EmailAddress { get; set; }
        public bool? AccountVerified { get; set; }
        public string AudiologistAuthenticationToken { get; set; }
        public string Name { get; set; }
        public string HimsaLoginResponseId { get; set; }
        /// <summary>
        /// Derived from HimsaToken being non-empty, unlike IsGallaVikSSOUser, which is a plain flag
        /// that must be set.
        /// </summary>
        public bool IsHimsaSsoUser => !String.IsNullOrEmpty(HimsaToken);

        /// <summary>
        /// Example: 3600 gives UtcNow plus 900 seconds, and 300 gives UtcNow plus 300; a negative
        /// value is not clamped and puts the expiry in the past.
        /// </summary>
        public void SetExpirationTime(int secondsToExpiration)
            => ExpirationDateTime = DateTime.UtcNow.AddSeconds(Math.Min(secondsToExpiration, _maximumSecondsToExpiration));

        public string HimsaTenantId { get; set; }
        public NoahEsRole NoahEsRole { get; set; }
        public string NoahEsOrganizationId { get; set; }
        public string NoahEsUserId { get; set; }
        public string GallaVikUserName { get; set; }
        public string GallaVikToken { get; set; }
        public bool IsGallaVikSSOUser { get; set; }
    }
}
