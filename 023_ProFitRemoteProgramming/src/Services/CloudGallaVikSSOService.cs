/*
 * Runs a browser-based SSO sign-in. The service listens on a loopback HTTP port and opens the
 * sign-in URL for that port in the default browser. It then waits for the browser to call back,
 * signs into the cloud with the returned query parameters, and redirects the browser to a portal
 * URL that reflects the result. Sign-out only opens the sign-out URL in the browser.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Models;

namespace ProFit.RemoteProgramming.Services
{
    /// <summary>
    /// Service for initiating GallaVik SSO login. 
    /// </summary>
    internal class CloudGallaVikSSOService : BaseCloudService, ICloudGallaVikSSOService
    {
        #region Constants and Fields

        private readonly ICloudUrlService _cloudUrlService;
        private readonly ICloudAuthenticationService _cloudAuthenticationService;
        private const int TIME_OUT_MINUTES = 2;
        #endregion

        public CloudGallaVikSSOService(
            ICloudServiceProviderWrapper cloudServiceProviderWrapper,
            ICloudUrlService cloudUrlService,
            ICloudAuthenticationService cloudAuthenticationService)
            : base(cloudServiceProviderWrapper)
        {
            _cloudUrlService = cloudUrlService;
            _cloudAuthenticationService = cloudAuthenticationService;
        }

        public async Task GallaVikSignInAsync(CancellationToken cancellationToken)
        {
            // The same port goes into both the listener prefix and the sign-in URL, so the
            // browser's callback reaches this listener.
            var availablePort = _cloudUrlService.GetAvailablePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add(LocalUrl(availablePort));
            listener.Start();
            using var _ = Process.Start(new ProcessStartInfo(CloudServiceProvider.GetGallaVikSSOAccountSignInUrl(availablePort)) { UseShellExecute = true });
            var contextTask = listener.GetContextAsync();
            // This task never completes on its own and ends only when the token is cancelled.
            var timeoutTask = Task.Delay(Timeout.Infinite, cancellationToken);

            await Task.WhenAny(contextTask, timeoutTask);
            // On cancellation the browser gets no answer, and the using declaration disposes the
            // listener.
            if (cancellationToken.IsCancellationRequested)
            {
                return; // return early
            }

            var context = await contextTask; 
            // The query string of the callback request carries the SSO response.
            var signInResult = await SignInToTeleHearAsync(context.Request.QueryString, cancellationToken);
            using var response = context.Response;
            response.Redirect(CloudServiceProvider.GetTeleHearPortalRedirectUrl(signInResult.GetRedirectUrl()));
        }

        public void GallaVikSignOut()
        {
            using var _ = Process.Start(new ProcessStartInfo(CloudServiceProvider.GetGallaVikSSOAccountSignOutUrl()) { UseShellExecute = true });
        }

        /// <summary>
        /// A non-OK SSO response is returned unchanged; an OK response is replaced by an error only
        /// when the cloud sign-in does not succeed.
        /// </summary>
        private async Task<IGallaVikSSOResponse> SignInToTeleHearAsync(NameValueCollection queryParams, CancellationToken cancellationToken)
        {
            var ssoResponse = GallaVikSSOResponse.FromQueryString(queryParams);
            if (ssoResponse is GallaVikSSOResponseOk ok)
            {
                var signInResult = await _cloudAuthenticationService.SignIntoTelehearWithGallaVikSsoLoginResponseAsync(ok, cancellationToken);
                if (signInResult != CloudSignInResult.CloudUserLogInAttemptSuccessful)
                {
                    return GallaVikSSOResponse.ErrorFromSignInResult(signInResult);
                }
            }

            return ssoResponse;
        }

        /// <summary>
        /// Binds to the loopback address only; HttpListener prefixes must end with a slash.
        /// </summary>
        private string LocalUrl(uint port) => $"http://127.0.0.1:{port}/";
    }
}
