/*
 * Runs a browser-based single sign-on. It picks a free local port, listens on it with an
 * HttpListener, opens the sign-in URL in the default browser and waits for the browser to come
 * back to that port. The first request's query string yields a login response id and an error
 * value. A small localized HTML page is written back before the main window is brought to the
 * front. The service also refreshes access tokens and opens the sign-out page.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Data.CloudResponses;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;

namespace ProFit.RemoteProgramming.Services
{
    public class HimsaSsoAuthenticationService : BaseCloudService, IHimsaSsoAuthenticationService
    {
        private IBasicLog _logger;
        /// <summary>
        /// Upper bound on the wait for the browser to return to the local listener.
        /// </summary>
        private readonly TimeSpan _authenticationTimeout = TimeSpan.FromMinutes(10);
        private readonly ICloudUrlService _cloudUrlService;

        public HimsaSsoAuthenticationService(ICloudServiceProviderWrapper cloudServiceProviderWrapper, ICloudUrlService cloudUrlService)
             : base(cloudServiceProviderWrapper)
        {
            _logger = BasicLogManager.GetLogger(GetType());
            _cloudUrlService = cloudUrlService;
        }

        public async Task<HimsaLoginResponse> AuthorizeHimsaSingleSignOnAsync(CancellationToken cancellationToken)
        {
            var port = _cloudUrlService.GetAvailablePort();

            HttpListener listener = new HttpListener();
            try
            {
                // HttpListener prefixes must end in a slash. The same port is passed to
                // GetHimsaSignInUrl below.
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // UseShellExecute lets the URL open in the default browser instead of being run as
                // a program.
                Process.Start(new ProcessStartInfo
                {
                    FileName = CloudServiceProvider.GetHimsaSignInUrl(port),
                    UseShellExecute = true
                });

                // Only the first incoming request is taken; later requests are not answered.
                var himsaAuthenticationResponse = listener.GetContextAsync();

                // Cancelling the token ends this delay as canceled, which also wins WhenAny, so
                // cancellation and the 10-minute timeout both return null.
                var timeoutTask = Task.Delay(_authenticationTimeout, cancellationToken);

                var completedTask = await Task.WhenAny(himsaAuthenticationResponse, timeoutTask).ConfigureAwait(false);

                if (completedTask != himsaAuthenticationResponse)
                {
                    listener?.Stop();
                    return null;
                }

                var context = himsaAuthenticationResponse.Result;
                var request = context.Request;
                var response = context.Response;

                var responseString = GetLoginResponseTemplate(request.QueryString["loginResponseId"]);

                var buffer = Encoding.UTF8.GetBytes(responseString);

                // The length is set before the body is written. Closing the output stream finishes
                // the response to the browser.
                response.ContentLength64 = buffer.Length;
                var output = response.OutputStream;
                await output.WriteAsync(buffer, 0, buffer.Length);
                output.Close();

                // Code after ConfigureAwait(false) may run on a pool thread, so window activation
                // is marshaled to the UI dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    System.Windows.Application.Current.MainWindow?.Activate();
                });

                // Both values come straight from the query string and are null when absent.
                return new HimsaLoginResponse(
                    request.QueryString["loginResponseId"],
                    request.QueryString["error"]);
            }
            finally
            {
                ((IDisposable)listener)?.Dispose();
            }
        }

        private static string GetLoginResponseTemplate(string loginResponseId)
        {
            string body = "";
            // A missing or empty id gets the failure heading; otherwise the page shows the success
            // heading plus instructions.
            if (string.IsNullOrEmpty(loginResponseId))
            {
                body = $"<h1>{UITranslator.GetString(ProFitStringKeys.HimsaLoginUnsuccessfulHeader)}</h1>";
            }
            else
            {
                body = $"<h1>{UITranslator.GetString(ProFitStringKeys.HimsaLoginSuccessfulHeader)}</h1>\r\n                                  <p>{UITranslator.GetString(ProFitStringKeys.HimsaLoginSuccessfulInstructions)}</p>";
            }
            var responseString = 
                $@"<!DOCTYPE html>
                                <html lang=""{TranslationContext.CurrentLocale}"">
                                <head>
                                    <meta charset=""UTF-8"">
                                    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
                                    <title>{UITranslator.GetString(ProFitStringKeys.HimsaLoginDuocmentTitle)}</title>
                                </head>
                                <body>
                                    {body}
                                </body>
                                </html>";
            return responseString;
        }

        public async Task<AuthenticateUserResponse> RefreshHimsaAccessTokenAsync(string refreshToken, string email)
        {
            // Returns null without a cloud call when either argument is null or empty.
            if (string.IsNullOrEmpty(refreshToken) || string.IsNullOrEmpty(email))
            {
                return null;
            }

            return await CloudServiceProvider.RefreshHimsaAuthenticationAsync(refreshToken, email);
        }

        public void SignOutOfHimsa()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = CloudServiceProvider.GetHimsaSignOutUrl(),
                UseShellExecute = true
            });

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                System.Windows.Application.Current.MainWindow?.Activate();
            });
        }
    }
}
