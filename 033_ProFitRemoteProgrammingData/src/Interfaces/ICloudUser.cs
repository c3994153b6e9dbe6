using System;
using ProFit.RemoteProgramming.Data.Enums;

namespace ProFit.RemoteProgramming.Data.Interfaces;

/// <summary>
/// Holds the tokens and profile for one signed-in clinician across the supported identity
/// providers.
/// </summary>
public interface ICloudUser
{
    #region firebase such as firebase id token and refresh token

    /// <summary>
    /// Derived through SetExpirationTime, which takes seconds until expiry rather than an absolute
    /// time.
    /// </summary>
    DateTime ExpirationDateTime { get; }

    CloudAuthenticationStatus AuthenticationStatus { get; }
    /// <summary>
    /// These tokens are settable so a refresh can replace them without creating a new user.
    /// </summary>
    string FirebaseAuthenticationToken { get; set; }
    string AuthenticationRefreshToken { get; set; }
    string HimsaRefreshToken { get; set; }
    string HimsaToken { get; set; }
    string HimsaIdToken { get; set; }
    string UserID { get; }
    #endregion

    ICloudAudiologist Audiologist { get; set; }
    string EmailAddress { get; set; }
    bool? AccountVerified { get; set; }

    string AudiologistAuthenticationToken { get; set; }
    string Name { get; set; }
    /// <summary>
    /// Takes a relative lifetime: for example, 3600 sets the expiry one hour after the call.
    /// </summary>
    void SetExpirationTime(int secondsToExpiration);
    string HimsaLoginResponseId { get; set; }

    #region HIMSA SSO Properties.
    /// <summary>
    /// Indicates whether the user has logged in with HIMSA SSO.
    /// </summary>
    bool IsHimsaSsoUser { get; }

    /// <summary>
    /// Users can have multiple organizations within the same account.
    /// </summary>
    string HimsaTenantId { get; set; }
    #endregion

    public NoahEsRole NoahEsRole { get; set; }

    /// <summary>
    /// This is non-empty when the logged in user is a NOAH ES user.
    /// Maps to '_audcloud_audiologists.noah_es_organization_id' for NA and EU.
    /// </summary>
    public string NoahEsOrganizationId { get; set; }

    /// <summary>
    /// ID assigned by Noah ES backend, NOT by Cloud backend.
    /// Maps to '_audcloud_audiologists.noah_es_user_id' for NA and EU.
    /// </summary>
    public string NoahEsUserId { get; set; }

    /// <summary>
    /// GallaVik login session state.
    /// </summary>
    public bool IsGallaVikSSOUser { get; set; }
}
