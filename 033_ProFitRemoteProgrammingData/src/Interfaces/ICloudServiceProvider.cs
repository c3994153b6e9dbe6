/*
 * Defines the contract for a cloud backend client used in remote programming. The client keeps one
 * current user and signs users in with an email and password, stored tokens, HIMSA SSO or GallaVik
 * SSO, and signs them out. It also handles account email and password actions, fetches
 * audiologist, enrolled patient, preset, hearing aid and self-check data, checks phones and sends
 * SMS through Twilio, and builds portal URLs as plain strings. Most data calls wrap their results
 * in CloudHttpResponse, while authentication calls return their response types directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data.CloudResponses;
using ProFit.RemoteProgramming.Data.Enums;

namespace ProFit.RemoteProgramming.Data.Interfaces;

public interface ICloudServiceProvider
{
    /// <summary>
    /// Read-only in this contract: SetCurrentUser and ClearCurrentUser are the only declared ways
    /// to change it.
    /// </summary>
    public ICloudUser CurrentUser { get; }
    public string NoahEsPortalRegion { get; }

    void SetCurrentUser(ICloudUser user);
    void ClearCurrentUser();
    /// <summary>
    /// Every parameter of both refresh methods defaults to null, so callers can invoke them with no
    /// arguments.
    /// </summary>
    Task<RefreshAuthenticationResponse> RefreshAuthenticationAsync(string refreshToken = null);
    Task<AuthenticateUserResponse> RefreshHimsaAuthenticationAsync(string refreshToken = null, string email = null);
    Task<AuthenticateUserResponse> AuthenticateUserWithEmailAndPasswordAsync(string email, string password);
    Task<AuthenticateUserResponse> AuthenticateUserWithEmailAndTokenAsync(string authenticationToken);
    Task SignOutAsync();

    /// <summary>
    /// Most results below are wrapped in CloudHttpResponse&lt;T&gt;, unlike the authentication
    /// calls above. The HIMSA SSO token calls and the Noah ES connection check are exceptions that
    /// return their response types directly.
    /// </summary>
    Task<CloudHttpResponse<ChangePasswordForUserResponse>> ChangePasswordForUserAsync(
        string emailAddress, string oldPassword, string newPassword);

    Task<CloudHttpResponse<bool>> SendEmailVerificationEmailAsync(string authenticationTokenForEmail, string languageCode);
    Task<CloudHttpResponse<PasswordResetStatus>> SendPasswordResetRequestAsync(string email, string languageCode);
    Task<CloudHttpResponse<bool>> SetAudiologistEmailVerifiedAsync(string audiologistId);
    Task<CloudHttpResponse<bool>> SetAudiologistEmailNotificationLanguageAsync(string audiologistId, string language, string name, string targetAudience);
    Task<CloudHttpResponse<string>> GetAudiologistTokenAsync(CloudInviteTokenGenerationMetadata inviteTokenGenerationMetadata);
    Task<AuthenticateUserResponse> GetAudiologistTokenWithHimsaSsoTokenAsync(string himsaSsoAuthenticationToken, string himsaRefreshToken);
    Task<AuthenticateUserResponse> GetAudiologistTokenWithHimsaSsoAsync(string loginResponseId);
    Task<HimsaAppConnectionResponse> GetNoahEsAppConnectionStatusAsync(string audiologistAuthToken, string noahEsOrgId);
    Task<CloudHttpResponse<ICloudAudiologist>> GetAudiologistAsync(string audiologistId);
    Task<CloudHttpResponse<IRemoteSessionAccessKeys>> GetRemoteSessionAccessKeysAsync(string audiologistId, string enrolledPatientId);

    Task<CloudHttpResponse<PhoneInfo>> TwilioCheckPhoneInfoAsync(string phoneNumberWithCountryCode);

    Task<CloudHttpResponse<TwilioSmsSendStatus>> SendTwilioSmsAsync(string languageCode, string phoneNumberWithCountryCode,
        string type, string manufacturer, string code, string downloadLink);

    Task<CloudHttpResponse<CloudEnrolledPatientInfo>> GetEnrolledPatientInfoAsync(string officeSystemId);
    Task<CloudHttpResponse<CloudPatientRemoteProgrammingTokenInfo>> GetRemoteProgrammingTokenAsync(string officeSystemId);

    /// <summary>
    /// Presets and hearing aid data come back as dictionaries keyed by string, while updates take
    /// read-only lists.
    /// </summary>
    Task<CloudHttpResponse<IDictionary<string, CustomPresetGetInfo>>> GetCustomPresetsAsync(string patientId);
    Task<CloudHttpResponse<bool>> UpdateCustomPresetsAsync(string patientId, IReadOnlyList<CustomPresetUpdateInfo> customMemoryUpdates);
    Task<CloudHttpResponse<IDictionary<string, CloudPatientHearingAidData>>> GetCloudPatientHearingAidData(string patientId);
    Task<CloudHttpResponse<NoahESPatientData>> GetNoahEsPatientWithLegacyPatientId(string legacyPatientId);
    Task<CloudHttpResponse<bool>> UpdateSelfCheckResultsAsync(string patientId, IReadOnlyList<SelfCheckResultItem> selfCheckResults);

    /// <summary>
    /// URL builders are synchronous and return strings, and both account sign-in builders, for
    /// HIMSA and for GallaVik, take a uint port.
    /// </summary>
    string GetHimsaSignInUrl(uint port);
    string GetHimsaSignOutUrl();
    string GetSignUpUrl(string targetAudience);
    string GetPatientListUrl(string targetAudience);
    string GetPatientProfileUrl(string enrolledPatientId, string enrolledPatientAudiologistId, string targetAudience);
    string GetExpiredPasswordUrl(string email);
    string GetResetPasswordUrl();
    string GetNoahEsPortalUrl();

    /// <summary>
    /// Takes canned StringHttpResponse values keyed by Endpoint, so there is at most one response
    /// per endpoint because dictionary keys are unique.
    /// </summary>
    void ApplyMockResponses(Dictionary<Endpoint, StringHttpResponse> mockResponseContexts);

    string GetGallaVikSSOAccountSignInUrl(uint port);
    string GetGallaVikSSOAccountSignOutUrl();
    string GetGallaVikSSOSignInUrl();
    public string GetTeleHearPortalRedirectUrl(string redirectEndpoint);
    public Task<AuthenticateUserResponse> AuthenticateTeleHearUserWithGallaVikSSOAsync(string username, string token);

    /// <summary>
    /// Unlike the other GallaVik members, this support check is asynchronous, and it returns a
    /// plain bool with no CloudHttpResponse wrapper.
    /// </summary>
    public Task<bool> GetIsGallaVikSSOSupportedAsync();
}
