/*
 * Declares cloud sign-in: several ways to sign in, each ending in a CloudSignInResult, plus token
 * refresh, password change and reset, and sign-out. It also exposes the current ICloudUser and a
 * CurrentUserChanged event. Single sign-on runs in two steps: one method returns a login response
 * rather than a result, and a second method takes that response to finish signing in.
 */
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Data.CloudResponses;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Models;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudAuthenticationService
    {
        event EventHandler<CloudUserChangedEventArgs> CurrentUserChanged;

        ICloudUser CurrentUser { get; }

        Task<CloudSignInResult> SignInAsync(string email, string password);

        Task<CloudSignInResult> SignInWithTokenAsync(string email, string authenticationToken);

        Task<CloudSignInResult> SignInWithSavedTokenAsync();

        Task<HimsaLoginResponse> SignInWithHimsaSingleSignOnAsync(CancellationToken cancellationToken);

        Task<CloudSignInResult> SignIntoTelehearWithHimsaSsoLoginResponseAsync(HimsaLoginResponse loginResponseId);

        Task<CloudSignInResult> SignIntoTelehearWithGallaVikSsoLoginResponseAsync(GallaVikSSOResponseOk gallaVikSSOResponse, CancellationToken cancellationToken);

        /// <summary>
        /// With no argument the refresh token is null; the result enum makes NotLoggedIn and
        /// SubscriptionAlreadyInUse other names for PasswordExpired and RefreshTokenInvalid, so a
        /// comparison against either name matches both.
        /// </summary>
        Task<CloudAuthenticationRefreshResult> RefreshAuthenticationAsync(string refreshToken = null);

        Task<(CloudChangePasswordResult Result, int UserError)> ChangePasswordAsync(string email, string currentPassword, string newPassword);

        /// <summary>
        /// Asks the cloud to e-mail a password reset link, in the given language, to the account of this address.
        /// </summary>
        Task<ProFit.RemoteProgramming.Data.Enums.PasswordResetStatus> SendPasswordResetRequestAsync(string email, string languageCode);

        Task SignOutAsync();

        Task<CloudSignInResult> SignInCloudUserAsync(ICloudUser cloudUser);
    }
}
