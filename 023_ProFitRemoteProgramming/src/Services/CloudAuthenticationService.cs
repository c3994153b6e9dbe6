/*
 * Signs users into and out of the cloud service by email and password, a supplied token, a refresh
 * token kept in the Windows Credential Manager, HIMSA single sign-on or GallaVik single sign-on.
 * Each path that gets an authentication response passes it to the private SignInAsync, which maps
 * errors to CloudSignInResult values and hands the user to SignInCloudUserAsync. That method
 * checks HIMSA app connection state, requires email verification for non-SSO users, registers the
 * user with the provider and initializes the audiologist record. Only after all of that succeeds
 * are CurrentUser and the stored refresh token updated. Sign-out, including the forced sign-out
 * after a rejected refresh, clears provider and HIMSA state and raises CurrentUserChanged.
 */
using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data.CloudResponses;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Firebase.Utils;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Enums;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.RemoteProgramming.Services {
    using AdysTech.CredentialManager;
    using ProFit.Framework.Components;
    using ProFit.RemoteProgramming.Args;
    using ProFit.RemoteProgramming.Interfaces;
    using ProFit.RemoteProgramming.Models;
    using System.Linq;

    /// <summary>
    /// A class that manages Cloud authentication and sign-in/sign-out.
    /// </summary>
    public class CloudAuthenticationService : BaseCloudService, ICloudAuthenticationService {

        #region Constants

        /// <summary>
        /// Fixed user name stored alongside the refresh token in the credential entry; only the
        /// password part carries data.
        /// </summary>
        private const string TelehearCredentialsUsername = "TelehearUser";
        /// <summary>
        /// Credential Manager target name under which the refresh token is saved, read and deleted.
        /// </summary>
        private const string TelehearRefreshTokenTarget = "TelehearRefreshToken";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Used both to start HIMSA single sign-on and to sign out of HIMSA when a session ends or
        /// its authorization is rejected.
        /// </summary>
        private IHimsaSsoAuthenticationService _himsaSsoAuthenticationService;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudAuthenticationService"/> class.
        /// </summary>
        public CloudAuthenticationService(ICloudServiceProviderWrapper cloudServiceProviderWrapper, IHimsaSsoAuthenticationService himsaSsoAuthenticationService) : base(cloudServiceProviderWrapper) {

            this._himsaSsoAuthenticationService = himsaSsoAuthenticationService;
        }

        #endregion Constructors

        #region Accessors and Mutators

        /// <inheritdoc />
        public event EventHandler<CloudUserChangedEventArgs> CurrentUserChanged;

        /// <inheritdoc />
        public ICloudUser CurrentUser { get; private set; }

        /// <summary>
        /// Gets or sets the saved Telehear refresh token.
        /// </summary>
        private string SavedTelehearRefreshToken {
            // Each read queries the Credential Manager again for a generic credential and yields
            // null when no entry exists.
            get => CredentialManager.GetCredentials(TelehearRefreshTokenTarget, CredentialType.Generic)?.Password;
            // Writing null or an empty string deletes the entry, through SaveCredential.
            set {
                try {
                    SaveCredential(TelehearRefreshTokenTarget, value);
                } catch {
                    // If saving throws, any existing entry is removed so an older token is not
                    // left behind to be used by a later SignInWithSavedTokenAsync.
                    DeleteCredential(TelehearRefreshTokenTarget);
                }
            }
        }

        #endregion Accessors and Mutators

        #region Methods

        /// <inheritdoc />
        public async Task<CloudSignInResult> SignInAsync(string email, string password) {

            // Both the success and failure results of the provider call go through the shared
            // SignInAsync, which decides the outcome.
            var signInResult = await this.CloudServiceProvider.AuthenticateUserWithEmailAndPasswordAsync(email, password).ConfigureAwait(false);
            return await this.SignInAsync(email, signInResult).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<CloudSignInResult> SignInWithTokenAsync(string email, string authenticationToken) {

            // Only the token is sent to the provider; the caller's email is later written onto the
            // returned user by SignInAsync.
            var signInResult = await this.CloudServiceProvider.AuthenticateUserWithEmailAndTokenAsync(authenticationToken).ConfigureAwait(false);
            return await this.SignInAsync(email, signInResult).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<CloudSignInResult> SignInWithSavedTokenAsync() {

            // A missing or empty stored token returns at once, with no network call.
            if (this.SavedTelehearRefreshToken is null || this.SavedTelehearRefreshToken == "")
                return CloudSignInResult.NoRefreshToken;

            // The stored refresh token is exchanged for a fresh authentication token before any
            // sign-in is tried.
            var refreshResponse = await this.CloudServiceProvider.RefreshAuthenticationAsync(this.SavedTelehearRefreshToken).ConfigureAwait(false);
            var refreshStatus = refreshResponse.Data;

            // An invalid refresh token and a response without an authentication token are both
            // reported as NoRefreshToken, so the caller treats them alike.
            if (refreshStatus == RefreshAuthenticationStatus.RefreshTokenInvalid || string.IsNullOrEmpty(refreshResponse.AuthenticationToken))  {
                 return CloudSignInResult.NoRefreshToken;

            } else if (refreshStatus == RefreshAuthenticationStatus.CommunicationsError) {
                // A communications error leaves the stored token in place, because no sign-in was
                // attempted and the setter was not called.
                return CloudSignInResult.UnexpectedError;

            } else {
                // No email is known on this path, so the address from the authentication response
                // itself is passed back into SignInAsync.
                var signInResult = await this.CloudServiceProvider.AuthenticateUserWithEmailAndTokenAsync(refreshResponse.AuthenticationToken).ConfigureAwait(false);

                return await this.SignInAsync(signInResult?.Data?.EmailAddress, signInResult).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public Task<HimsaLoginResponse> SignInWithHimsaSingleSignOnAsync(CancellationToken cancellationToken) {
            // Only runs the HIMSA authorization; the resulting HimsaLoginResponse must be passed
            // to SignIntoTelehearWithHimsaSsoLoginResponseAsync to finish signing in.
            return this._himsaSsoAuthenticationService.AuthorizeHimsaSingleSignOnAsync(cancellationToken);
        }

        /// <inheritdoc />
        public async Task<CloudSignInResult> SignIntoTelehearWithHimsaSsoLoginResponseAsync(HimsaLoginResponse himsaLoginResponse) {
            // A response without a LoginResponseId is a failure. With no error text it counts as a
            // cancelled sign-on; otherwise the error string picks the result.
            if (string.IsNullOrEmpty(himsaLoginResponse?.LoginResponseId)) {
                if (string.IsNullOrEmpty(himsaLoginResponse?.Error))
                    return CloudSignInResult.SignOnCancelled;

                if (himsaLoginResponse.Error == ZenrovioAuthenticationResponseErrors.NoahMigrationInProgress)
                    return CloudSignInResult.NoahMigrationInProgress;

                // A HimsaAdminRequired error is reported as UserNotConnectedToTelehear.
                if (himsaLoginResponse.Error == ZenrovioAuthenticationResponseErrors.HimsaAdminRequired)
                    return CloudSignInResult.UserNotConnectedToTelehear;

                if (himsaLoginResponse.Error == ZenrovioAuthenticationResponseErrors.HimsaUserInAnotherOrg)
                    return CloudSignInResult.HimsaUserInAnotherOrg;

                // Any error string not matched above becomes UnexpectedError.
                return CloudSignInResult.UnexpectedError;

            }

            // The HIMSA login response id is exchanged for an audiologist token, and the shared
            // SignInAsync takes over from there.
            var signInResult = await this.CloudServiceProvider.GetAudiologistTokenWithHimsaSsoAsync(himsaLoginResponse.LoginResponseId).ConfigureAwait(false);

            return await this.SignInAsync(signInResult?.Data?.EmailAddress, signInResult).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<CloudSignInResult> SignIntoTelehearWithGallaVikSsoLoginResponseAsync(GallaVikSSOResponseOk gallaVikSSOResponse, CancellationToken cancellationToken) {
            // The cancellation token is not passed to the provider call; it is checked only after
            // authentication returns.
            var signInResult = await this.CloudServiceProvider.AuthenticateTeleHearUserWithGallaVikSSOAsync(gallaVikSSOResponse.Username, gallaVikSSOResponse.Token);

            // If cancellation was requested while authenticating, the result is discarded and the
            // user is not signed in, even when authentication succeeded.
            if (cancellationToken.IsCancellationRequested)
                return CloudSignInResult.SignOnCancelled;

            return await this.SignInAsync(signInResult?.Data?.EmailAddress, signInResult);
        }

        /// <summary>
        /// An auxiliary method to sign a Cloud user in based on a Cloud Audiologist authentication cloudResponse.
        /// </summary>
        /// <param name="email">The signed-in user's email address.</param>
        /// <param name="cloudResponse">The Cloud authentication token cloudResponse.</param>
        private async Task<CloudSignInResult> SignInAsync(string email, AuthenticateUserResponse cloudResponse) {
            // A response with no user data is a failure; its error code maps to a
            // CloudSignInResult, and unlisted codes become UnexpectedError.
            if (cloudResponse.Data is null) {
                return cloudResponse.Error switch {
                    AuthenticateUserError.TooManyLoginAttempts => CloudSignInResult.TooManyLoginAttempts,
                    AuthenticateUserError.InvalidCredentials => CloudSignInResult.CloudUserNotAuthenticated,
                    AuthenticateUserError.PasswordExpired => CloudSignInResult.PasswordExpired,
                    AuthenticateUserError.EmailNotVerified => CloudSignInResult.EmailNotVerified,
                    AuthenticateUserError.PasswordChangeRequired => CloudSignInResult.PasswordChangeRequired,
                    AuthenticateUserError.NoahMigrationInProgress => CloudSignInResult.NoahMigrationInProgress,
                    AuthenticateUserError.NoahMigrationInProgressAdmin => CloudSignInResult.NoahMigrationInProgressAdmin,
                    AuthenticateUserError.NoahMigrationCompleted => CloudSignInResult.NoahMigrationCompleted,
                    _ => CloudSignInResult.UnexpectedError,
                };
            }

            // The email passed in overwrites the address on the user object. For example,
            // SignInWithTokenAsync relies on this to attach the caller's email.
            cloudResponse.Data.EmailAddress = email;
            return await this.SignInCloudUserAsync(cloudResponse.Data).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<CloudSignInResult> SignInCloudUserAsync(ICloudUser cloudUser) {
            
            // Order matters here: HIMSA checks, email verification, provider registration,
            // initialization, and only then the public CurrentUser and saved token. Any early
            // return leaves CurrentUser unchanged.
            if (cloudUser is null) {
                return CloudSignInResult.CloudUserNotAuthenticated;
            }

            if (cloudUser.IsHimsaSsoUser) {
                // HIMSA SSO users must have a usable Noah ES app connection before anything else
                // is checked.
                var noahEsAppConnectionResponse = await this.CloudServiceProvider.GetNoahEsAppConnectionStatusAsync(cloudUser.AudiologistAuthenticationToken, cloudUser.NoahEsOrganizationId);

                // Administrator status changes two outcomes below: which missing-permission result
                // is returned, and whether a scheduled or running migration blocks sign-in.
                var isAdministrator = NoahEsRole.IsAdministratorRole(cloudUser.NoahEsRole);
                // An "invalid_authorization" error ends the HIMSA session and the provider's user,
                // and is reported as AuthenticationTimeout.
                if (noahEsAppConnectionResponse.Error == "invalid_authorization") {
                    this._himsaSsoAuthenticationService.SignOutOfHimsa();
                    this.CloudServiceProvider.ClearCurrentUser();

                    return CloudSignInResult.AuthenticationTimeout;
                }

                // A null MissingPermissions list counts as zero, so only a non-empty list blocks
                // sign-in.
                if ((noahEsAppConnectionResponse.MissingPermissions?.Count() ?? 0) > 0) {
                    return isAdministrator ? CloudSignInResult.HimsaSsoAdminMissingTelehearPermissions : CloudSignInResult.HimsaSsoMissingTelehearPermissions;
                }

                // Connected, DatabaseMigrationComplete and ConnectionRemoved let sign-in continue.
                // A migration that is in progress or scheduled blocks non-administrators only.
                // Error and any unlisted status return UnexpectedError.
                switch (noahEsAppConnectionResponse.HimsaAppConnectionStatus) {
                    case HimsaAppConnectionResponse.HimsaAppConnectionStatusMessage.Connected:
                        break;
                    case HimsaAppConnectionResponse.HimsaAppConnectionStatusMessage.DatabaseMigrationComplete:
                        break;
                    case HimsaAppConnectionResponse.HimsaAppConnectionStatusMessage.ConnectionRemoved:
                        break;
                    case HimsaAppConnectionResponse.HimsaAppConnectionStatusMessage.DatabaseMigrationInProgress:
                    case HimsaAppConnectionResponse.HimsaAppConnectionStatusMessage.DatabaseMigrationScheduled:
                        if (!isAdministrator) {
                            return CloudSignInResult.NoahMigrationInProgress;
                        }
                        break;
                    case HimsaAppConnectionResponse.HimsaAppConnectionStatusMessage.Error:
                    default:
                        return CloudSignInResult.UnexpectedError;
                }
            }

            // Check whether cloudUser's email address is verified
            if (cloudUser.AccountVerified != true && !cloudUser.IsHimsaSsoUser) {
                // If not, send E-mail verification E-mail
                return (await this.CloudServiceProvider.SendEmailVerificationEmailAsync(cloudUser.FirebaseAuthenticationToken, TranslationContext.CurrentLocale).ConfigureAwait(false)).Data
                    ? CloudSignInResult.EmailNotVerified
                    : CloudSignInResult.UnexpectedError;
            }

            // Store the authenticated user
            this.CloudServiceProvider.SetCurrentUser(cloudUser);
            // The provider already holds the user during initialization, so if initialization
            // fails it must be cleared again to avoid keeping a user whose sign-in was rejected.
            var initializationResult = await this.InitializeCloudUserAsync(cloudUser).ConfigureAwait(false);
            if (initializationResult != CloudSignInResult.CloudUserLogInAttemptSuccessful) {

                this.CloudServiceProvider.ClearCurrentUser();
                return initializationResult;
            }

            // CurrentUserChanged fires here only, after every check and initialization step has
            // passed.
            this.SetCurrentUser(cloudUser);
            // The refresh token is persisted only on full success; a null or empty token deletes
            // the stored entry.
            this.SavedTelehearRefreshToken = cloudUser.AuthenticationRefreshToken;
            return CloudSignInResult.CloudUserLogInAttemptSuccessful;
        }

        /// <summary>
        /// Performs initialization on a given signed-in Cloud user. This method assumes that the Cloud client is already authenticated.
        /// The user cannot perform Cloud operations until (1) the user email address has been verified and (2) after initialization has succeeded.
        /// </summary>
        /// <param name="cloudUser">The signed-in Cloud user.</param>
        /// <returns>A <see cref="CloudSignInResult"/> with the cloud login attempt's results.</returns>
        private async Task<CloudSignInResult> InitializeCloudUserAsync(ICloudUser cloudUser) {

            // Check whether the email address of user's Cloud Audiologist record is verified
            var audiologistCloudResponse = await this.CloudServiceProvider.GetAudiologistAsync(cloudUser.UserID).ConfigureAwait(false);
            // A successful HTTP call with no audiologist record means the user is not
            // authenticated; any other status with no data is an unexpected error.
            if (audiologistCloudResponse.Data is null) {
                return audiologistCloudResponse.HttpStatusCode == HttpStatusCode.OK ? CloudSignInResult.CloudUserNotAuthenticated : CloudSignInResult.UnexpectedError;
            }

            // Email verification is set up first; if it fails, the notification language is never
            // touched.
            var result = await this.InitializeAudiologistEmailVerificationInfoAsync(cloudUser, audiologistCloudResponse.Data).ConfigureAwait(false);
            if (result != CloudSignInResult.CloudUserLogInAttemptSuccessful){
                return result;
            }

            // Ensure the e-mail notification language in the Cloud Audiologist object
            result = await this.InitializeEmailNotificationLanguageInfoAsync(cloudUser, audiologistCloudResponse.Data).ConfigureAwait(false);
            // The audiologist record is attached to the user only when both initialization steps
            // succeed.
            if (result == CloudSignInResult.CloudUserLogInAttemptSuccessful) {
                cloudUser.Audiologist = audiologistCloudResponse.Data;
            }

            return result;
        }

        /// <summary>
        /// Returns whether account verification info was successfully initialized.
        /// </summary>
        /// <param name="cloudUser">The user that has been successfully authenticated.</param>
        /// <param name="cloudAudiologist">The user's associated Audiologist record.</param>
        /// <returns>A task that returns a <see cref="CloudSignInResult"/> with the cloud login attempt's results.</returns>
        private async Task<CloudSignInResult> InitializeAudiologistEmailVerificationInfoAsync(ICloudUser cloudUser, ICloudAudiologist cloudAudiologist) {
            // An unverified audiologist record is marked verified on the server; this step is
            // reached only after SignInCloudUserAsync has returned early for unverified non-SSO
            // users.
            if (!cloudAudiologist.EmailVerified) {

                var setEmailVerifiedResponse = await this.CloudServiceProvider.SetAudiologistEmailVerifiedAsync(cloudUser.UserID).ConfigureAwait(false);
                // A false result from the update fails the whole sign-in with UnexpectedError and
                // leaves the local flag unchanged.
                if (!setEmailVerifiedResponse.Data) {
                    return CloudSignInResult.UnexpectedError;
                }

                // If the Audiologist is updated successfully, ensure the local cloudResponse reflects the new Audiologist E-mail verification status
                cloudAudiologist.EmailVerified = true;
            }

            return CloudSignInResult.CloudUserLogInAttemptSuccessful;
        }

        /// <summary>
        /// Returns whether the audiologist's email notification language was successfully initialized.
        /// </summary>
        /// <param name="cloudUser">The user that has been successfully authenticated.</param>
        /// <param name="cloudAudiologist">The user's associated Audiologist record.</param>
        /// <returns>A task that returns a <see cref="CloudSignInResult"/> with the cloud login attempt's results.</returns>
        private async Task<CloudSignInResult> InitializeEmailNotificationLanguageInfoAsync(ICloudUser cloudUser, ICloudAudiologist cloudAudiologist) {
            // Update the cloud Audiologist if the email notification language isn't set, or is set to some other language
            var currentLocale = TranslationContext.CurrentLocale;
            var currentTargetAudience = TranslationContext.CurrentTargetAudience;
            // The server is updated only when the stored language differs from the current locale,
            // including when none is stored yet, so repeat sign-ins in the same locale make no
            // call.
            if (cloudAudiologist.Public.EmailNotificationLanguage != currentLocale) {

                var setEmailNotificationLanguageResponse = await this.CloudServiceProvider.SetAudiologistEmailNotificationLanguageAsync(cloudUser.UserID, currentLocale, cloudUser.Name, currentTargetAudience).ConfigureAwait(false);
                // Only HTTP 200 counts as success; any other status fails the sign-in.
                if (setEmailNotificationLanguageResponse.HttpStatusCode != HttpStatusCode.OK) {
                    return CloudSignInResult.UnexpectedError;
                }
            }

            return CloudSignInResult.CloudUserLogInAttemptSuccessful;
        }

        /// <inheritdoc />
        public async Task<CloudAuthenticationRefreshResult> RefreshAuthenticationAsync(string refreshToken = null) {

            // Authentication refresh requires a signed-in user
            if (this.CurrentUser is null && refreshToken is null) {
                // Throws only when there is neither a signed-in user nor an explicit refresh
                // token.
                throw new InvalidOperationException("Failed to refresh authentication because user is not currently logged in.");
            }
            // With no internet connection, the method returns before any token expiry check or
            // server call.
            if (!HttpUtilities.IsConnectedToInternet()) {
                return CloudAuthenticationRefreshResult.InternetConnectionLost;
            }

            // The server is contacted only once the token has expired, that is when
            // ExpirationDateTime is at or before now; an unexpired token reports success without
            // any network call.
            if (this.CurrentUser.ExpirationDateTime <= DateTime.UtcNow) {
                var refreshAuthenticationResponse = (await this.CloudServiceProvider.RefreshAuthenticationAsync(refreshToken).ConfigureAwait(false)).Data;
                if (refreshAuthenticationResponse == RefreshAuthenticationStatus.RefreshTokenInvalid || refreshAuthenticationResponse == RefreshAuthenticationStatus.PasswordExpired) {
                    // An invalid refresh token or an expired password signs the user out with
                    // isDroppedFromCloud set to true, so CurrentUserChanged listeners can tell a
                    // forced sign-out from a chosen one.
                    await this.SignOutAsync(true).ConfigureAwait(false);
                }

                // Every status other than the three listed, including success, maps to
                // RefreshSuccessful.
                return refreshAuthenticationResponse switch {
                    RefreshAuthenticationStatus.RefreshTokenInvalid => CloudAuthenticationRefreshResult.RefreshTokenInvalid,
                    RefreshAuthenticationStatus.PasswordExpired => CloudAuthenticationRefreshResult.PasswordExpired,
                    RefreshAuthenticationStatus.CommunicationsError => CloudAuthenticationRefreshResult.CommunicationsError,
                    _ => CloudAuthenticationRefreshResult.RefreshSuccessful,
                };
            }

            return CloudAuthenticationRefreshResult.RefreshSuccessful;
        }

        /// <inheritdoc />
        public async Task<(CloudChangePasswordResult Result, int UserError)> ChangePasswordAsync(string email, string currentPassword, string newPassword) {
                var changePasswordResponse = await this.CloudServiceProvider.ChangePasswordForUserAsync(email, currentPassword, newPassword).ConfigureAwait(false);
                // A null response Data switches on null, matches no case and falls through to
                // UnexpectedError with a minimum length of 0. Each matched case also returns the
                // server's PasswordMinimumLength for the caller to show.
                switch (changePasswordResponse.Data?.Error) {
                    case PasswordChangeError.None:
                        return (CloudChangePasswordResult.PasswordChangeAttemptSuccessful, changePasswordResponse.Data.PasswordMinimumLength);
                    case PasswordChangeError.InvalidCredentials:
                        return (CloudChangePasswordResult.InvalidCredentials, changePasswordResponse.Data.PasswordMinimumLength);
                    case PasswordChangeError.PasswordNotSecure:
                        return (CloudChangePasswordResult.NewPasswordNotSecure, changePasswordResponse.Data.PasswordMinimumLength);
                    case PasswordChangeError.PasswordPreviouslyUsed:
                        return (CloudChangePasswordResult.NewPasswordRecentlyUsed, changePasswordResponse.Data.PasswordMinimumLength);
                }

            var minimumLength = changePasswordResponse.Data?.PasswordMinimumLength ?? 0;
            return (CloudChangePasswordResult.UnexpectedError, minimumLength);
        }

        /// <inheritdoc />
        public async Task<PasswordResetStatus> SendPasswordResetRequestAsync(string email, string languageCode) {
            // The provider's reset status is returned as it is, with no mapping.
            return (await this.CloudServiceProvider.SendPasswordResetRequestAsync(email, languageCode).ConfigureAwait(false)).Data;
        }

        /// <inheritdoc />
        public Task SignOutAsync() {
            // A chosen sign-out is never reported as a drop from the cloud.
            return this.SignOutAsync(false);
        }

        private async Task SignOutAsync(bool isDroppedFromCloud) {
            await this.CloudServiceProvider.SignOutAsync().ConfigureAwait(false);

            // The HIMSA refresh token is checked before CurrentUser is cleared below. A HIMSA
            // sign-out happens only for users who hold one.
            if (CurrentUser?.HimsaRefreshToken != null) {
                this._himsaSsoAuthenticationService.SignOutOfHimsa();
            }

            // The provider's user is cleared before the event fires, so listeners already see a
            // signed-out provider.
            this.CloudServiceProvider.ClearCurrentUser();
            this.SetCurrentUser(null, isDroppedFromCloud);
        }

        /// <summary>
        /// Sets the current Telehear user (<see cref="CurrentUser"/>) and sends a notification.
        /// </summary>
        /// <param name="user">The current user.</param>
        /// <param name="isDroppedFromCloud">Whether the user has been dropped from the Cloud.</param>
        private void SetCurrentUser(ICloudUser user, bool isDroppedFromCloud = false) {
            // Interface operands compare by reference, so the event fires only when the user
            // actually changes. For example, a second SignOutAsync after the first sets null again
            // and raises nothing.
            if (this.CurrentUser != user) {
                this.CurrentUser = user;
                this.CurrentUserChanged?.Invoke(this, new CloudUserChangedEventArgs(isDroppedFromCloud));
            }
        }

        /// <summary>
        /// Deletes the credential with the given target name.
        /// </summary>
        /// <param name="targetName">Name of the target.</param>
        private void DeleteCredential(string targetName) {

            // Removal is tried only when a generic credential with this target exists.
            if (CredentialManager.GetCredentials(targetName, CredentialType.Generic) is not null)
                CredentialManager.RemoveCredentials(targetName, CredentialType.Generic);
        }

        /// <summary>
        /// Saves the credential.
        /// </summary>
        /// <param name="targetName">Name of the target.</param>
        /// <param name="value">The value.</param>
        private void SaveCredential(string targetName, string value) {

            // An empty value is treated as a request to delete the stored credential, not to store
            // an empty password.
            if (string.IsNullOrEmpty(value)) {
                this.DeleteCredential(targetName);
                return;
            }

            // The token becomes the password of a NetworkCredential under the fixed user name. The
            // entry is saved with LocalMachine persistence under the given target, which the
            // getter reads back by the same target.
            var credentials = new NetworkCredential(TelehearCredentialsUsername, value);
            var credential = credentials.ToICredential();
            credential.Persistance = Persistance.LocalMachine;
            credential.TargetName = targetName;
            credential.SaveCredential(false);
        }

        #endregion Methods

    }
}
