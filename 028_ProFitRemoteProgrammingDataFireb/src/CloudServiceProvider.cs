/*
 * Wraps the cloud web services behind ICloudServiceProvider. Each async call builds a JSON body
 * with CloudJsonProvider, sends it through the HttpHelper to a URL from CloudEndpointProvider, and
 * turns the status code and parsed body into a typed response. All sign-in paths end in
 * ProcessZenrovioAuthenticationResponseAsync, which trades the returned access token for a second
 * token through GetFirebaseAuthenticationToken and builds a FirebaseUser. That user is not stored
 * here; it becomes _firebaseUser only through SetCurrentUser, and most later calls read their
 * tokens and ids from it, so sign-in and SetCurrentUser must come first. When the endpoint
 * provider reports China endpoints, many calls move the token into an authorization header and
 * adapt the response shape. The remaining methods compose portal URLs from endpoint strings and
 * encoded query parameters, and ApplyMockResponses installs canned responses keyed by endpoint
 * URL.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Newtonsoft.Json;
using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Data.CloudResponses;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Firebase.Models;
using ProFit.RemoteProgramming.Data.Firebase.Utils;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.Resources.GlobalResources;

namespace ProFit.RemoteProgramming.Data.Firebase
{
    /// <summary>
    /// Web service client for communicating with the Cloud.
    /// </summary>
    public class CloudServiceProvider : ICloudServiceProvider
    {
        /// <summary>
        /// Sends every request in this class. It also holds the canned responses that
        /// ApplyMockResponses installs.
        /// </summary>
        private readonly ProFit.RemoteProgramming.Data.Firebase.Utils.HttpHelper _httpHelper;
        /// <summary>
        /// Fixed at construction from the database environment. Its IsUsingChinaEndpoints flag
        /// decides, in many methods, whether the token goes in a header or in the body and how the
        /// reply is read.
        /// </summary>
        private readonly CloudEndpointProvider _endpointProvider;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The signed-in user whose tokens and ids feed the requests. The constructor,
        /// SetCurrentUser and ClearCurrentUser are the only writers, and none of them leaves it
        /// null, so members read it without a null check.
        /// </summary>
        private FirebaseUser _firebaseUser;

        /// <summary>
        /// The logger goes through ThrowIfNull before it is stored. The current user starts as an
        /// empty FirebaseUser, so token reads before sign-in see that user's empty values rather
        /// than a null reference.
        /// </summary>
        internal CloudServiceProvider(DatabaseEnvironment databaseEnvironment, ICategorizedLogger logger)
        {
            _endpointProvider = new CloudEndpointProvider(databaseEnvironment);
            _httpHelper = new HttpHelper();

            _logger = logger.ThrowIfNull("logger");

            _firebaseUser = new FirebaseUser();
        }

        public ICloudUser CurrentUser => _firebaseUser;

        /// <summary>
        /// The type pattern fails for null as well as for any other ICloudUser implementation, so
        /// both cases throw ArgumentException and the current user stays as it was.
        /// </summary>
        public void SetCurrentUser(ICloudUser user)
        {
            if (!(user is FirebaseUser currentUser))
            {
                throw new ArgumentException("The specified object is not of type FirebaseUser.", "user");
            }

            _firebaseUser = currentUser;
        }

        /// <summary>
        /// Also clears NoahEsPortalRegion, so after sign-out GetNoahEsPortalUrl falls back to the
        /// "us" region until the next single sign-on login sets it again.
        /// </summary>
        public void ClearCurrentUser()
        {
            _firebaseUser = new FirebaseUser();
            NoahEsPortalRegion = null;
        }

        /// <summary>
        /// Runs in two steps: it posts the refresh token to get a new audiologist access token,
        /// then exchanges that token for a second ID token through GetFirebaseAuthenticationToken.
        /// The current user is updated only when both steps succeed. A null argument uses the
        /// stored refresh token; an explicit one is sent as given.
        /// </summary>
        public async System.Threading.Tasks.Task<RefreshAuthenticationResponse> RefreshAuthenticationAsync(string refreshToken = null)
        {
            if (refreshToken == null)
            {
                refreshToken = _firebaseUser.AuthenticationRefreshToken;
            }

            string requestJson = CloudJsonProvider.GetJsonForRefreshAuthenticationEndpoint(refreshToken);
            StringHttpResponse httpResponse = await _httpHelper
                .PostWithErrorsReturnedAsync(_endpointProvider.RefreshAuthenticationEndpoint, requestJson, "RefreshAuthenticationAsync").ConfigureAwait(false);
            HttpStatusCode statusCode = httpResponse.HttpStatusCode;

            // The body is parsed before the status is checked because error replies also carry the
            // Error and Message fields used below.
            RefreshAuthenticationData refreshDataResponse = DeserializeObject<RefreshAuthenticationData>(httpResponse.Data, "RefreshAuthenticationAsync");
            
            // A null result means the body could not be parsed. It is reported as LoginFailed with
            // no error text, whatever the HTTP status was.
            if (refreshDataResponse == null)
            {
                _logger.Info($"{nameof(RefreshAuthenticationAsync)} - Failed refreshing authentication: null response.");
                return new RefreshAuthenticationResponse(RefreshAuthenticationStatus.LoginFailed, statusCode, null, null, null);
            }

            // Non-OK replies are classified by their error string: "invalid_refresh_token" gives
            // Expired, "password_expired" gives PasswordExpired, and any other value, including
            // null, gives LoginFailed. Each carries the server's error and message.
            if (statusCode != HttpStatusCode.OK)
            {
                _logger.Info($"{nameof(RefreshAuthenticationAsync)} - Failed refreshing authentication: {refreshDataResponse.Error}");
                if (refreshDataResponse.Error == "invalid_refresh_token")
                {
                    return new RefreshAuthenticationResponse(RefreshAuthenticationStatus.Expired, statusCode, null, refreshDataResponse.Error, refreshDataResponse.Message);
                }

                if (refreshDataResponse.Error == "password_expired")
                {
                    return new RefreshAuthenticationResponse(RefreshAuthenticationStatus.PasswordExpired, statusCode, null, refreshDataResponse.Error, refreshDataResponse.Message);
                }

                return new RefreshAuthenticationResponse(RefreshAuthenticationStatus.LoginFailed, statusCode, null, refreshDataResponse.Error, refreshDataResponse.Message);
            }

            _logger.Info($"{nameof(RefreshAuthenticationAsync)} - Refreshing authentication for {refreshDataResponse.UserId}");
            // The first step succeeded here. Its access token is exchanged for the ID token that
            // most data calls put in their body or header.
            ExchangeAuthForGoogleAuthResponse accessTokenResponse = await this.GetFirebaseAuthenticationToken(refreshDataResponse.AccessToken).ConfigureAwait(false);
            // A failed exchange (null response or empty IdToken) is reported as Expired. The
            // status code still comes from the first call, which was OK.
            if (string.IsNullOrEmpty(accessTokenResponse?.IdToken))
            {
                return new RefreshAuthenticationResponse(RefreshAuthenticationStatus.Expired, statusCode, null, refreshDataResponse.Error, refreshDataResponse.Message);
            }

            // Updates the existing user in place rather than replacing it. Only the access token,
            // ID token, expiry and status change, and the stored refresh token is kept as it was.
            if (_firebaseUser != null)
            {
                _firebaseUser.AudiologistAuthenticationToken = refreshDataResponse.AccessToken;
                _firebaseUser.FirebaseAuthenticationToken = accessTokenResponse.IdToken;
                // ExpiresIn comes from the exchange reply, so the expiry follows the ID token and
                // not the audiologist access token.
                _firebaseUser.SetExpirationTime(accessTokenResponse.ExpiresIn);
                _firebaseUser.AuthenticationStatus = CloudAuthenticationStatus.Authenticated;

                _logger.Info($"{nameof(RefreshAuthenticationAsync)} - Updated current user authentication status.");
            }

            _logger.Info($"{nameof(RefreshAuthenticationAsync)} - Success");
            // On success only the new access token is returned. The ID token is kept on the
            // current user only.
            return new RefreshAuthenticationResponse(RefreshAuthenticationStatus.Success, statusCode, refreshDataResponse.AccessToken,
                refreshDataResponse.Error, refreshDataResponse.Message);
        }

        /// <summary>
        /// Either argument may be null; both are passed as they are to the JSON builder. The reply
        /// goes through the same mapping as every other sign-in, so the result is a new user and
        /// the current user is not changed here.
        /// </summary>
        public async System.Threading.Tasks.Task<AuthenticateUserResponse> RefreshHimsaAuthenticationAsync(string refreshToken = null,
            string email = null)
        {
            _logger.Info($"{nameof(RefreshHimsaAuthenticationAsync)}");
            string requestJson = CloudJsonProvider.GetJsonForRefreshHimsaTokenEndpoint(refreshToken, email);
            StringHttpResponse httpResponse = await _httpHelper
                .PostWithErrorsReturnedAsync(_endpointProvider.RefreshHimsaTokenEndpoint, requestJson, nameof(RefreshHimsaAuthenticationAsync)).ConfigureAwait(false);

            ZenrovioAuthenticationResponse zenrovioAuthenticationResponse = DeserializeObject<ZenrovioAuthenticationResponse>(httpResponse.Data, "RefreshHimsaAuthenticationAsync");

            return await ProcessZenrovioAuthenticationResponseAsync(zenrovioAuthenticationResponse, httpResponse.HttpStatusCode).ConfigureAwait(false);
        }

        /// <summary>
        /// The extra header asks the sign-in endpoint to refuse accounts of single sign-on users,
        /// so those users must come in through the SSO methods. The email is written to the log and
        /// the password is not.
        /// </summary>
        public async System.Threading.Tasks.Task<AuthenticateUserResponse> AuthenticateUserWithEmailAndPasswordAsync(string email, string password)
        {
            _logger.Info($"{nameof(AuthenticateUserWithEmailAndPasswordAsync)} - {email}");
            string requestJson = CloudJsonProvider.GetJsonForSignInEndpoint(email, password);

            var extraHeaders = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("preventHimsaSsoUsers", "true")
            };

            // PostWithErrorsReturnedAsync is used so that a failed login still yields a body whose
            // Error field ProcessZenrovioAuthenticationResponseAsync can map to a specific reason.
            StringHttpResponse httpResponse = await _httpHelper
                .PostWithErrorsReturnedAsync(_endpointProvider.SignInEndpoint, requestJson, extraHeaders, nameof(AuthenticateUserWithEmailAndPasswordAsync)).ConfigureAwait(false);

            ZenrovioAuthenticationResponse zenrovioAuthenticationResponse = DeserializeObject<ZenrovioAuthenticationResponse>(httpResponse.Data, "AuthenticateUserWithEmailAndPasswordAsync");

            return await ProcessZenrovioAuthenticationResponseAsync(zenrovioAuthenticationResponse, httpResponse.HttpStatusCode).ConfigureAwait(false);
        }

        /// <summary>
        /// Signs in with a previously issued token instead of credentials; the reply is mapped
        /// exactly as for a password sign-in.
        /// </summary>
        public async System.Threading.Tasks.Task<AuthenticateUserResponse> AuthenticateUserWithEmailAndTokenAsync(string authenticationToken)
        {
            _logger.Info($"{nameof(AuthenticateUserWithEmailAndTokenAsync)}");
            string requestJson = CloudJsonProvider.GetJsonForSignInWithTokenEndpoint(authenticationToken);

            StringHttpResponse httpResponse = await _httpHelper
                .PostWithErrorsReturnedAsync(_endpointProvider.SignInWithTokenEndpoint, requestJson, nameof(AuthenticateUserWithEmailAndTokenAsync)).ConfigureAwait(false);

            ZenrovioAuthenticationResponse zenrovioAuthenticationResponse = DeserializeObject<ZenrovioAuthenticationResponse>(httpResponse.Data, nameof(AuthenticateUserWithEmailAndTokenAsync));

            return await ProcessZenrovioAuthenticationResponseAsync(zenrovioAuthenticationResponse, httpResponse.HttpStatusCode).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts an empty JSON object, "{}", with the audiologist token as the authorization
        /// header. A non-OK status is only logged: no exception is thrown and the local user is
        /// left in place, so callers clear it with ClearCurrentUser.
        /// </summary>
        public async System.Threading.Tasks.Task SignOutAsync()
        {
            _logger.Info($"{nameof(SignOutAsync)}");
            string requestJson = JsonConvert.SerializeObject(new { });
            StringHttpResponse httpResponse = await _httpHelper.PostWithAuthorizationHeaderAsync(_endpointProvider.SignOutEndpoint, requestJson,
                _firebaseUser.AudiologistAuthenticationToken, nameof(SignOutAsync)).ConfigureAwait(false);

            if (httpResponse.HttpStatusCode != HttpStatusCode.OK)
            {
                _logger.Info($"{nameof(SignOutAsync)} - Failed to sign out - Error code: {httpResponse.HttpStatusCode}");
            }
        }

        /// <summary>
        /// Only the status matters here: the result is true exactly when the reply is 200 OK, and
        /// the body is not read.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<bool>> SendEmailVerificationEmailAsync(string email, string languageCode)
        {
            string requestJson = CloudJsonProvider.GetJsonForVerifyEmailEndpoint(email);
            HttpStatusCode statusCode = (await _httpHelper.PostAsync(_endpointProvider.VerifyEmailEndpoint, requestJson, nameof(SendEmailVerificationEmailAsync)).ConfigureAwait(false)).HttpStatusCode;

            return new CloudHttpResponse<bool>(statusCode == HttpStatusCode.OK, statusCode);
        }

        public async System.Threading.Tasks.Task<CloudHttpResponse<PasswordResetStatus>> SendPasswordResetRequestAsync(string email, string languageCode)
        {
            // The reset request goes to the ResetPassword endpoint; only a failure carries details.
            string requestJson = CloudJsonProvider.GetJsonForResetPasswordEndpoint(email, languageCode);
            // A failure reply keeps its body, which is parsed below for the log line.
            StringHttpResponse httpResponse = await _httpHelper
                .PostWithErrorsReturnedAsync(_endpointProvider.VerifyEmailEndpoint, requestJson, nameof(SendPasswordResetRequestAsync)).ConfigureAwait(false);

            HttpStatusCode statusCode = httpResponse.HttpStatusCode;
            // On success the body is not read at all.
            if (statusCode == HttpStatusCode.OK)
            {
                return new CloudHttpResponse<PasswordResetStatus>(PasswordResetStatus.OK, statusCode);
            }

            // The parsed error and message go only to the log. The returned status depends on the
            // HTTP code alone, and a null parse result is tolerated through the null-conditional
            // reads.
            PasswordResetResponse passwordResetResponse = DeserializeObject<PasswordResetResponse>(httpResponse.Data, nameof(SendPasswordResetRequestAsync));
            _logger.Info($"{nameof(SendPasswordResetRequestAsync)} - Failed - Error code: {statusCode}, {passwordResetResponse?.Error}: {passwordResetResponse?.Message}");

            // An address with no account is answered with Not Found.
            return new CloudHttpResponse<PasswordResetStatus>(statusCode == HttpStatusCode.NotFound ? PasswordResetStatus.EmailNotFound : PasswordResetStatus.OtherError, statusCode);
        }

        /// <summary>
        /// Sets the account language with the audiologist token in a header. On non-China endpoints
        /// a second call then sets the email notification language, with the ID token in the body.
        /// The result reflects the last call made: for example, OK on the first call and 500 on the
        /// second returns false with status 500. A failed first call returns false without trying
        /// the second.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<bool>> SetAudiologistEmailNotificationLanguageAsync(string audiologistId, string language, string name, string targetAudience)
        {
            string requestJson = CloudJsonProvider.GetJsonForSetAccountLanguageEndpoint(audiologistId, language, name, targetAudience, _endpointProvider.IsUsingChinaEndpoints);
            HttpStatusCode statusCode = (await _httpHelper.PostWithAuthorizationHeaderAsync(_endpointProvider.SetAccountLanguageEndpoint, requestJson,
                _firebaseUser.AudiologistAuthenticationToken, nameof(SetAudiologistEmailNotificationLanguageAsync)).ConfigureAwait(false)).HttpStatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                if (!_endpointProvider.IsUsingChinaEndpoints)
                {
                    requestJson = CloudJsonProvider.GetJsonForSetEmailNotificationLanguageEndpoint(_firebaseUser.FirebaseAuthenticationToken, audiologistId, language);
                    statusCode = (await _httpHelper.PostAsync(_endpointProvider.SetEmailNotificationLanguageEndpoint, requestJson, nameof(SetAudiologistEmailNotificationLanguageAsync)).ConfigureAwait(false)).HttpStatusCode;
                }

                return new CloudHttpResponse<bool>(statusCode == HttpStatusCode.OK, statusCode);
            }

            return new CloudHttpResponse<bool>(false, statusCode);
        }

        /// <summary>
        /// Maps the change-password reply to a ChangePasswordForUserResponse. Success carries the
        /// new refresh and access tokens, and each known error string picks one error variant. Only
        /// the user id is logged, never the passwords.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<ChangePasswordForUserResponse>> ChangePasswordForUserAsync(string emailAddress, string oldPassword, string newPassword)
        {
            _logger.Info($"{nameof(ChangePasswordForUserAsync)} - {_firebaseUser.UserID}");
            string requestJson = CloudJsonProvider.GetJsonForChangePasswordEndpoint(emailAddress, oldPassword, newPassword);
            StringHttpResponse httpResponse = await _httpHelper
                .PostWithErrorsReturnedAsync(_endpointProvider.ChangePasswordEndpoint, requestJson, nameof(ChangePasswordForUserAsync)).ConfigureAwait(false);

            HttpStatusCode statusCode = httpResponse.HttpStatusCode;

            ChangePasswordResponse passwordChangeResponse = DeserializeObject<ChangePasswordResponse>(httpResponse.Data, "ChangePasswordForUserAsync");
            // An unparseable body is reported as a network failure even when the status is OK,
            // because the new tokens cannot be read without it.
            if (passwordChangeResponse == null)
            {
                return new CloudHttpResponse<ChangePasswordForUserResponse>(new ChangePasswordForUserResponse(PasswordChangeError.PasswordChangNetworkFailure), statusCode);
            }

            if (statusCode == HttpStatusCode.OK)
            {
                return new CloudHttpResponse<ChangePasswordForUserResponse>(new ChangePasswordForUserResponse(passwordChangeResponse.RefreshToken, passwordChangeResponse.AccessToken), statusCode);
            }

            if (passwordChangeResponse.Error == "invalid_credentials")
            {
                return new CloudHttpResponse<ChangePasswordForUserResponse>(new ChangePasswordForUserResponse(PasswordChangeError.InvalidPassword), statusCode);
            }

            // This case uses the constructor that takes MinimumLength, so the caller can show the
            // length the server demands rather than a fixed error.
            if (passwordChangeResponse.Error == "password_requirements_not_met")
            {
                return new CloudHttpResponse<ChangePasswordForUserResponse>(new ChangePasswordForUserResponse(passwordChangeResponse.MinimumLength), statusCode);
            }

            if (passwordChangeResponse.Error == "password_previously_used")
            {
                return new CloudHttpResponse<ChangePasswordForUserResponse>(new ChangePasswordForUserResponse(PasswordChangeError.PasswordPreviouslyUsedError), statusCode);
            }

            // Any other error string, including null, falls back to the network-failure variant.
            return new CloudHttpResponse<ChangePasswordForUserResponse>(new ChangePasswordForUserResponse(PasswordChangeError.PasswordChangNetworkFailure), statusCode);
        }

        /// <summary>
        /// The ID token goes into the JSON body in every case. On China endpoints it is also sent
        /// as an authorization header, and otherwise the error-returning post is used.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<ICloudAudiologist>> GetAudiologistAsync(string audiologistId)
        {
            string requestJson = CloudJsonProvider.GetJsonForGetAudiologistEndpoint(_firebaseUser.FirebaseAuthenticationToken, audiologistId, _endpointProvider.IsUsingChinaEndpoints);
            StringHttpResponse httpResponse;
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                httpResponse = await _httpHelper
                    .PostWithAuthorizationHeaderAsync(_endpointProvider.GetAudiologistEndpoint, requestJson, _firebaseUser.FirebaseAuthenticationToken, nameof(GetAudiologistAsync)).ConfigureAwait(false);
            }
            else
            {
                httpResponse = await _httpHelper
                    .PostWithErrorsReturnedAsync(_endpointProvider.GetAudiologistEndpoint, requestJson, nameof(GetAudiologistAsync));
            }
            HttpStatusCode statusCode = httpResponse.HttpStatusCode;

            string audiologistResponse = httpResponse.Data;
            // A non-OK status or an empty body yields a null audiologist, with the status kept so
            // callers can tell the two apart.
            if (statusCode != HttpStatusCode.OK || string.IsNullOrEmpty(audiologistResponse))
            {
                return new CloudHttpResponse<ICloudAudiologist>(null, statusCode);
            }

            FirebaseAudiologist firebaseAudiologist = DeserializeObject<FirebaseAudiologist>(audiologistResponse, nameof(GetAudiologistAsync));
            if (firebaseAudiologist != null)
            {
                // The requested id is written onto the parsed object, so the result always carries
                // the id that was asked for, whatever the body contained.
                firebaseAudiologist.AudiologistID = audiologistId;
            }

            return new CloudHttpResponse<ICloudAudiologist>(firebaseAudiologist, statusCode);
        }

        /// <summary>
        /// Requires the current user's Audiologist to be set, since its AudiologistID is read
        /// without a null check. The reply is expected as a JSON object with a "token" field.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<string>> GetAudiologistTokenAsync(CloudInviteTokenGenerationMetadata inviteTokenGenerationMetadata)
        {
            string requestJson = CloudJsonProvider.GetJsonForGetRemoteProgrammingInviteCodeEndpoint(_firebaseUser.Audiologist.AudiologistID,
                inviteTokenGenerationMetadata, _endpointProvider.IsUsingChinaEndpoints);
            StringHttpResponse httpResponse = await _httpHelper
                .PostWithAuthorizationHeaderAsync(_endpointProvider.GetRemoteProgrammingInviteCodeEndpoint, requestJson, _firebaseUser.FirebaseAuthenticationToken, nameof(GetAudiologistTokenAsync)).ConfigureAwait(false);

            HttpStatusCode statusCode = httpResponse.HttpStatusCode;
            if (httpResponse.HttpStatusCode == HttpStatusCode.OK)
            {
                // Only gives Json.NET the shape to bind, an object with a string token; its empty
                // value is never returned.
                var tokenAnonymousType = new
                {
                    token = ""
                };

                var typedTokenResponse = DeserializeAnonymousType(httpResponse.Data, tokenAnonymousType, "GetAudiologistTokenAsync");

                // A body that fails to parse gives a null token with the OK status kept.
                return new CloudHttpResponse<string>(typedTokenResponse?.token, statusCode);
            }

            return new CloudHttpResponse<string>(null, statusCode);
        }

        /// <summary>
        /// Trades the single sign-on token and its refresh token for a cloud session; the reply is
        /// mapped like every other sign-in.
        /// </summary>
        public async System.Threading.Tasks.Task<AuthenticateUserResponse> GetAudiologistTokenWithHimsaSsoTokenAsync(string himsaSsoAuthenticationToken, string himsaRefreshToken)
        {
            string requestJson = CloudJsonProvider.GetJsonForSignInWithHimsaSsoTokenEndpoint(himsaSsoAuthenticationToken, himsaRefreshToken);
            StringHttpResponse httpResponse = await _httpHelper
                .PostWithErrorsReturnedAsync(_endpointProvider.SignInWithHimsaSsoTokenEndpoint, requestJson, nameof(GetAudiologistTokenWithHimsaSsoTokenAsync)).ConfigureAwait(false);

            ZenrovioAuthenticationResponse responseObject = DeserializeObject<ZenrovioAuthenticationResponse>(httpResponse.Data, "GetAudiologistTokenWithHimsaSsoTokenAsync");

            return await ProcessZenrovioAuthenticationResponseAsync(responseObject, httpResponse.HttpStatusCode).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches the login result with a GET on the base URL followed by "/" and the login
        /// response id, for example ".../abc" for id "abc".
        /// </summary>
        public async Task<AuthenticateUserResponse> GetAudiologistTokenWithHimsaSsoAsync(string loginResponseId)
        {
            CloudJsonProvider.GetJsonForSignInWithHimsaSsoEndpoint(loginResponseId);

            string url = _endpointProvider.SignInWithHimsaSsoLoginResponseId + "/" + loginResponseId;

            StringHttpResponse httpResponse = await _httpHelper.GetAsync(url,
                nameof(GetAudiologistTokenWithHimsaSsoAsync)).ConfigureAwait(false);

            ZenrovioAuthenticationResponse responseObject = DeserializeObject<ZenrovioAuthenticationResponse>(httpResponse.Data, "GetAudiologistTokenWithHimsaSsoAsync");

            // The region is stored before the reply is mapped, so it is set, or reset to null when
            // the body cannot be parsed, even if the sign-in then fails.
            NoahEsPortalRegion = responseObject?.HimsaRegion;

            return await ProcessZenrovioAuthenticationResponseAsync(responseObject, httpResponse.HttpStatusCode).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the username and token as a JSON object with the properties "username" and
        /// "token". An unparseable reply stays null and is mapped to NetworkProblem.
        /// </summary>
        public async Task<AuthenticateUserResponse> AuthenticateTeleHearUserWithGallaVikSSOAsync(string username, string token)
        {
            string requestJson = JsonConvert.SerializeObject(new { username, token });
            StringHttpResponse httpResponse = await _httpHelper.PostAsync(_endpointProvider.GallaVikSignOnUrl, requestJson, nameof(AuthenticateTeleHearUserWithGallaVikSSOAsync));
            // The GallaVik credentials are stored on the response so that
            // ProcessZenrovioAuthenticationResponseAsync can copy them onto the new user.
            var responseObject = DeserializeObject<GallaVikSSOAuthenticationResponse>(httpResponse.Data, nameof(AuthenticateTeleHearUserWithGallaVikSSOAsync));
            if (responseObject != null)
            {
                responseObject.GallaVikUserName = username;
                responseObject.GallaVikToken = token;
            }
            return await ProcessZenrovioAuthenticationResponseAsync(responseObject, httpResponse.HttpStatusCode);
        }

        /// <summary>
        /// Posts an empty body to the connection endpoint followed by "/" and the organization id,
        /// with the caller's token rather than the current user's. The body is parsed before the
        /// status check because error replies carry Error and Message.
        /// </summary>
        public async Task<HimsaAppConnectionResponse> GetNoahEsAppConnectionStatusAsync(string audiologistAuthToken, string noahEsOrgId)
        {
            var response = await _httpHelper
                .PostWithAuthorizationHeaderAsync(_endpointProvider.GetHimsaAppConnectionEndpoint + "/" + noahEsOrgId, string.Empty, audiologistAuthToken, nameof(GetNoahEsAppConnectionStatusAsync))
                .ConfigureAwait(false);

            HimsaAppConnectionResponseData data = DeserializeObject<HimsaAppConnectionResponseData>(response.Data, nameof(GetNoahEsAppConnectionStatusAsync));

            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                // Failure returns an empty permission list and an empty status string, so callers
                // can iterate the list without a null check.
                return new HimsaAppConnectionResponse(new List<string>(), string.Empty, data?.Error, data?.Message);
            }

            return new HimsaAppConnectionResponse(data.MissingPermissions, data.HimsaConnectionStatus, null, null);
        }

        /// <summary>
        /// Asks for the access keys of one remote session between an audiologist and an enrolled
        /// patient. China endpoints add the ID token as a header; otherwise the body alone carries
        /// it.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<IRemoteSessionAccessKeys>> GetRemoteSessionAccessKeysAsync(string audiologistId, string enrolledPatientId)
        {
            string requestJson = CloudJsonProvider.GetJsonForGetRemoteProgrammingSessionTokenEndpoint(_firebaseUser.FirebaseAuthenticationToken, audiologistId, enrolledPatientId, _endpointProvider.IsUsingChinaEndpoints);

            StringHttpResponse httpResponse;
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                httpResponse = await _httpHelper
                    .PostWithAuthorizationHeaderAsync(_endpointProvider.GetRemoteProgrammingSessionTokenEndpoint, 
                        requestJson, _firebaseUser.FirebaseAuthenticationToken, nameof(GetRemoteSessionAccessKeysAsync)).ConfigureAwait(false);
            }
            else
            {
                httpResponse = await _httpHelper
                    .PostAsync(_endpointProvider.GetRemoteProgrammingSessionTokenEndpoint,
                        requestJson, nameof(GetRemoteSessionAccessKeysAsync)).ConfigureAwait(false);
            }

            HttpStatusCode statusCode = httpResponse.HttpStatusCode;

            // Any non-OK status returns null without parsing the body.
            if (statusCode != HttpStatusCode.OK)
            {
                return new CloudHttpResponse<IRemoteSessionAccessKeys>(null, statusCode);
            }

            var response = DeserializeObject<RemoteSessionAccessKeys>(httpResponse.Data, "GetRemoteSessionAccessKeysAsync");
            return new CloudHttpResponse<IRemoteSessionAccessKeys>(response, statusCode);
        }

        /// <summary>
        /// On China endpoints nothing is sent and success with 200 OK is reported straight away.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<bool>> SetAudiologistEmailVerifiedAsync(string audiologistId)
        {
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                return new CloudHttpResponse<bool>(true, HttpStatusCode.OK);
            }

            string requestJson = CloudJsonProvider.GetJsonForSetEmailVerifiedEndpoint(_firebaseUser.FirebaseAuthenticationToken, audiologistId);
            HttpStatusCode statusCode = 
                (await _httpHelper.PostAsync(_endpointProvider.SetEmailVerifiedEndpoint, requestJson, nameof(SetAudiologistEmailVerifiedAsync)).ConfigureAwait(false)).HttpStatusCode;

            return new CloudHttpResponse<bool>(statusCode == HttpStatusCode.OK, statusCode);
        }

        /// <summary>
        /// Looks up details for a number that already includes its country code. A body that cannot
        /// be parsed gives a null result even when the status is OK.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<PhoneInfo>> TwilioCheckPhoneInfoAsync(string phoneNumberWithCountryCode)
        {
            string requestJson = CloudJsonProvider.GetJsonForTwilioCheckPhoneInfoEndpoint(
                _firebaseUser.FirebaseAuthenticationToken, phoneNumberWithCountryCode, _endpointProvider.IsUsingChinaEndpoints);
            StringHttpResponse httpResponse;
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                httpResponse = await _httpHelper.PostWithAuthorizationHeaderAsync(
                    _endpointProvider.TwilioCheckPhoneInfoEndpoint, requestJson,
                    _firebaseUser.FirebaseAuthenticationToken, nameof(TwilioCheckPhoneInfoAsync)).ConfigureAwait(false);
            }
            else
            {
                httpResponse = await _httpHelper.PostAsync(
                    _endpointProvider.TwilioCheckPhoneInfoEndpoint, requestJson, nameof(TwilioCheckPhoneInfoAsync)
                    ).ConfigureAwait(false);
            }

            HttpStatusCode statusCode = httpResponse.HttpStatusCode;
            
            if (statusCode == HttpStatusCode.OK)
            {
                PhoneInfo responseObject = DeserializeObject<PhoneInfo>(httpResponse.Data, nameof(TwilioCheckPhoneInfoAsync));
                if(!(responseObject is null))
                {
                    return new CloudHttpResponse<PhoneInfo>(responseObject, statusCode);
                }
            }

            return new CloudHttpResponse<PhoneInfo>(null, statusCode);
        }

        /// <summary>
        /// Every text field is passed as given to the JSON builder; the server decides the message
        /// from type, manufacturer, code and link. As in the phone check, a parse failure gives a
        /// null result with the OK status.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<TwilioSmsSendStatus>> SendTwilioSmsAsync(string languageCode, string phoneNumberWithCountryCode, string type, string manufacturer, string code, string downloadLink)
        {
            string requestJson = CloudJsonProvider.GetJsonForSendTwilioSmsEndpoint(
                _firebaseUser.FirebaseAuthenticationToken, languageCode, phoneNumberWithCountryCode, type, manufacturer, code, downloadLink, _endpointProvider.IsUsingChinaEndpoints);
            StringHttpResponse httpResponse;
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                httpResponse = await _httpHelper.PostWithAuthorizationHeaderAsync(
                    _endpointProvider.SendTwilioSmsEndpoint, requestJson, _firebaseUser.FirebaseAuthenticationToken, nameof(SendTwilioSmsAsync)).ConfigureAwait(false);
            }
            else
            {
                httpResponse = await _httpHelper.PostAsync(
                    _endpointProvider.SendTwilioSmsEndpoint, requestJson, nameof(SendTwilioSmsAsync)
                ).ConfigureAwait(false);
            }            
            
            HttpStatusCode statusCode = httpResponse.HttpStatusCode;
            if (statusCode == HttpStatusCode.OK)
            {
                TwilioSmsSendStatus responseObject = DeserializeObject<TwilioSmsSendStatus>(httpResponse.Data, nameof(SendTwilioSmsAsync));
                if(!(responseObject is null))
                {
                    return new CloudHttpResponse<TwilioSmsSendStatus>(responseObject, statusCode);
                }
            }

            return new CloudHttpResponse<TwilioSmsSendStatus>(null, statusCode);
        }

        public async System.Threading.Tasks.Task<CloudHttpResponse<CloudEnrolledPatientInfo>> GetEnrolledPatientInfoAsync(string officeSystemId)
        {
            // Unlike its neighbours, this call tolerates a missing Audiologist and then passes a
            // null audiologist id.
            var requestJson = CloudJsonProvider.GetJsonForGetPatientByOfficeSystemIdEndpoint(
                _firebaseUser.FirebaseAuthenticationToken, _firebaseUser.Audiologist?.AudiologistID, officeSystemId, _endpointProvider.IsUsingChinaEndpoints);
            var responseData = "";
            StringHttpResponse httpResponse;
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                httpResponse = await _httpHelper
                    .PostWithAuthorizationHeaderAsync(_endpointProvider.GetPatientByOfficeSystemIdEndpoint, requestJson,
                        _firebaseUser.FirebaseAuthenticationToken, nameof(GetEnrolledPatientInfoAsync)).ConfigureAwait(false);
                // The quote stripping runs only on OK, because error bodies are not wrapped this
                // way and are not parsed below.
                if (httpResponse.HttpStatusCode == HttpStatusCode.OK)
                {
                    // we want to guarantee that the first character and last character are removed
                    // since the data object will be returned quoted as a string
                    responseData = httpResponse.Data.Substring(1, httpResponse.Data.Length - 2);
                }
            }
            else
            {
                httpResponse = await _httpHelper.PostAsync(
                    _endpointProvider.GetPatientByOfficeSystemIdEndpoint,
                    requestJson,
                    nameof(GetEnrolledPatientInfoAsync)).ConfigureAwait(false);
                // Non-China replies are used exactly as received.
                responseData = httpResponse.Data;
            }
            var statusCode = httpResponse.HttpStatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                var cloudPatientInfo = DeserializeObject<CloudEnrolledPatientInfo>(responseData, nameof(GetEnrolledPatientInfoAsync));
                if(!(cloudPatientInfo is null))
                {
                    return new CloudHttpResponse<CloudEnrolledPatientInfo>(cloudPatientInfo, statusCode);
                }
            }

            return new CloudHttpResponse<CloudEnrolledPatientInfo>(null, statusCode);
        }

        /// <summary>
        /// Requires the current user's Audiologist to be set. The result is tagged with the
        /// endpoint region so later code knows which cloud issued the code.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<CloudPatientRemoteProgrammingTokenInfo>> GetRemoteProgrammingTokenAsync(string officeSystemId)
        {
            string requestJson = CloudJsonProvider.GetJsonForGetRemoteProgrammingCodeByOfficeSystemIdEndpoint(
                _firebaseUser.FirebaseAuthenticationToken, _firebaseUser.Audiologist.AudiologistID, officeSystemId, _endpointProvider.IsUsingChinaEndpoints);
            StringHttpResponse httpResponse;
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                httpResponse = await _httpHelper.PostWithAuthorizationHeaderAsync(
                    _endpointProvider.GetRemoteProgrammingCodeByOfficeSystemIdEndpoint, requestJson,
                    _firebaseUser.FirebaseAuthenticationToken, nameof(GetRemoteProgrammingTokenAsync)).ConfigureAwait(false);
            }
            else
            {
                httpResponse = await _httpHelper.PostAsync(
                    _endpointProvider.GetRemoteProgrammingCodeByOfficeSystemIdEndpoint, requestJson, nameof(GetRemoteProgrammingTokenAsync)).ConfigureAwait(false);
            }
            HttpStatusCode statusCode = httpResponse.HttpStatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                var remoteProgrammingToken = DeserializeObject<CloudPatientRemoteProgrammingTokenInfo>(
                    httpResponse.Data, nameof(GetRemoteProgrammingTokenAsync));
                if(!(remoteProgrammingToken is null))
                {
                    remoteProgrammingToken.IsUsingChinaEndpoints = _endpointProvider.IsUsingChinaEndpoints;
                    return new CloudHttpResponse<CloudPatientRemoteProgrammingTokenInfo>(remoteProgrammingToken, statusCode);
                }
            }

            return new CloudHttpResponse<CloudPatientRemoteProgrammingTokenInfo>(null, statusCode);
        }

        public async System.Threading.Tasks.Task<CloudHttpResponse<IDictionary<string, CustomPresetGetInfo>>> GetCustomPresetsAsync(string patientId)
        {
            // Needs both the patient id and the current user's audiologist id; Audiologist must be
            // set.
            string requestJson = CloudJsonProvider.GetJsonForGetCustomMemoriesForPatientEndpoint(_firebaseUser.FirebaseAuthenticationToken, patientId, _firebaseUser.Audiologist.AudiologistID, _endpointProvider.IsUsingChinaEndpoints);
            StringHttpResponse httpResponse;
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                httpResponse = await _httpHelper
                    .PostWithAuthorizationHeaderAsync(_endpointProvider.GetCustomMemoriesForPatientEndpoint, requestJson, 
                        _firebaseUser.FirebaseAuthenticationToken, nameof(GetCustomPresetsAsync)).ConfigureAwait(false);
            }
            else
            {
                httpResponse = await _httpHelper
                    .PostAsync(_endpointProvider.GetCustomMemoriesForPatientEndpoint, requestJson, nameof(GetCustomPresetsAsync)).ConfigureAwait(false);
            }
            HttpStatusCode statusCode = httpResponse.HttpStatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                IDictionary<string, CustomPresetGetInfo> customPresets;
                // The two clouds return different shapes: China sends a JSON array of presets and
                // the others send an object keyed by identifier.
                if (_endpointProvider.IsUsingChinaEndpoints)
                {
                    // we get a list from the China cloud. We need a dictionary.
                    var customPresetList = DeserializeObject<List<CustomPresetGetInfo>>(httpResponse.Data, nameof(GetCustomPresetsAsync));
                    customPresets = new Dictionary<string, CustomPresetGetInfo>();
                    // Each preset's Identifier becomes its key; a list with identifiers "A" and
                    // "B" gives a dictionary with those two keys. Dictionary.Add throws
                    // ArgumentException if two presets share an identifier.
                    foreach (var customPreset in customPresetList)
                    {
                        customPresets.Add(customPreset.Identifier, customPreset);
                    }
                }
                else
                {
                    customPresets = DeserializeObject<Dictionary<string, CustomPresetGetInfo>>(httpResponse.Data, nameof(GetCustomPresetsAsync));
                }
                return new CloudHttpResponse<IDictionary<string, CustomPresetGetInfo>>(customPresets, statusCode);
            }

            return new CloudHttpResponse<IDictionary<string, CustomPresetGetInfo>>(null, statusCode);
        }

        public async System.Threading.Tasks.Task<CloudHttpResponse<bool>> UpdateCustomPresetsAsync(string patientId, IReadOnlyList<CustomPresetUpdateInfo> customMemoryUpdates)
        {
            // Uses the current user's UserID, not Audiologist.AudiologistID. The request always
            // sends the ID token as a header as well as in the body, whatever the region.
            string requestJson = CloudJsonProvider.GetJsonForUpdateCustomMemoriesEndpoint(_firebaseUser.FirebaseAuthenticationToken, patientId, _firebaseUser.UserID, customMemoryUpdates);
            HttpStatusCode statusCode =
                (await _httpHelper.PostWithAuthorizationHeaderAsync(_endpointProvider.UpdateCustomMemoriesEndpoint, requestJson,
                    _firebaseUser.FirebaseAuthenticationToken, nameof(UpdateCustomPresetsAsync)).ConfigureAwait(false)).HttpStatusCode;

            return new CloudHttpResponse<bool>(statusCode == HttpStatusCode.OK, statusCode);
        }

        /// <summary>
        /// Returns the patient's hearing aid data as a dictionary keyed by the property names of
        /// the JSON object. A parse failure gives null with the OK status kept.
        /// </summary>
        public async System.Threading.Tasks.Task<CloudHttpResponse<IDictionary<string, CloudPatientHearingAidData>>> GetCloudPatientHearingAidData(string patientId)
        {
            string requestJson = CloudJsonProvider.GetJsonForGetPatientDataEndpoint(_firebaseUser.FirebaseAuthenticationToken, patientId, _endpointProvider.IsUsingChinaEndpoints);
            StringHttpResponse httpResponse;
            if (_endpointProvider.IsUsingChinaEndpoints)
            {
                httpResponse = await _httpHelper
                    .PostWithAuthorizationHeaderAsync(_endpointProvider.GetPatientDataEndpoint, requestJson, _firebaseUser.FirebaseAuthenticationToken,
                        nameof(GetCloudPatientHearingAidData)).ConfigureAwait(false);
            }
            else
            {
                httpResponse = await _httpHelper
                    .PostAsync(_endpointProvider.GetPatientDataEndpoint, requestJson, nameof(GetCloudPatientHearingAidData)).ConfigureAwait(false);
            }
            HttpStatusCode statusCode = httpResponse.HttpStatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                IDictionary<string, CloudPatientHearingAidData> cloudPatientHearingAidData =
                    DeserializeObject<Dictionary<string, CloudPatientHearingAidData>>(httpResponse.Data, nameof(GetCloudPatientHearingAidData));
                return new CloudHttpResponse<IDictionary<string, CloudPatientHearingAidData>>(cloudPatientHearingAidData, statusCode);
            }

            return new CloudHttpResponse<IDictionary<string, CloudPatientHearingAidData>>(null, statusCode);
        }

        public async System.Threading.Tasks.Task<CloudHttpResponse<NoahESPatientData>> GetNoahEsPatientWithLegacyPatientId(string legacyPatientId)
        {
            // The legacy id is appended to the path as given.
            string requestUrl = $"{_endpointProvider.GetNoahESPatientDataEndpoint}/{legacyPatientId}";

            // Authorizes with the current user's HimsaToken rather than the cloud tokens used
            // elsewhere, so it needs a user signed in through that route.
            StringHttpResponse httpResponse = await _httpHelper
                .GetWithAuthorizationHeaderAsync(requestUrl, _firebaseUser.HimsaToken, nameof(GetNoahEsPatientWithLegacyPatientId)).ConfigureAwait(false);

            HttpStatusCode statusCode = httpResponse.HttpStatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                var noahEsPatientData = DeserializeObject<NoahESPatientData>(httpResponse.Data, nameof(GetNoahEsPatientWithLegacyPatientId));
                return new CloudHttpResponse<NoahESPatientData>(noahEsPatientData, statusCode);
            }

            return new CloudHttpResponse<NoahESPatientData>(null, statusCode);
        }

        public async System.Threading.Tasks.Task<CloudHttpResponse<bool>> UpdateSelfCheckResultsAsync(string patientId, IReadOnlyList<SelfCheckResultItem> selfCheckResults)
        {
            // Always a plain post with the ID token in the body; there is no China branch here.
            string requestJson = CloudJsonProvider.GetJsonForProFitSelfCheckEndpoint(_firebaseUser.FirebaseAuthenticationToken, patientId, selfCheckResults);
            HttpStatusCode statusCode = (await
                _httpHelper.PostAsync(_endpointProvider.ProFitSelfCheckEndpoint, requestJson, nameof(UpdateSelfCheckResultsAsync)).ConfigureAwait(false)).HttpStatusCode;

            return new CloudHttpResponse<bool>(statusCode == HttpStatusCode.OK, statusCode);
        }

        /// <summary>
        /// Returns the sign-in endpoint with the local port as its only query parameter; port 5000
        /// gives "...?port=5000".
        /// </summary>
        public string GetHimsaSignInUrl(uint port)
        {
            return $"{_endpointProvider.HimsaSignInEndpoint}?port={port}";
        }

        public string GetHimsaSignOutUrl()
        {
            return _endpointProvider.HimsaSignOutEndpoint;
        }

        /// <summary>
        /// The "?" is always appended, so without a target audience the result is the endpoint
        /// followed by a bare "?".
        /// </summary>
        public string GetSignUpUrl(string targetAudience)
        {
            var urlBuilder = new StringBuilder(_endpointProvider.TeleHearPortalSignUpEndpoint);
            var queryParameters = GetQueryParameters();
            AppendTargetAudienceQueryParameter(targetAudience, queryParameters);
            return AppendQueryParametersToUrl(urlBuilder, queryParameters);
        }

        /// <summary>
        /// Precedence: a single sign-on user gets the login-response portal URL, then the
        /// AlrezaCloudFeatures configuration gets the token-based portal URL, and only otherwise is
        /// the notifications page built with optional authentication wrapping.
        /// </summary>
        public string GetPatientListUrl(string targetAudience)
        {
            if (_firebaseUser.IsHimsaSsoUser)
            {
                return GetHimsaAuthenticatedTelehearPortalUrl();
            }
            if (UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.AlrezaCloudFeatures))
            {
                return GetAlrezaAuthenticationTelehearPortalUrl(_endpointProvider.TeleHearPortalNotificationsEndpointFragment);
            }

            var urlBuilder = new StringBuilder(_endpointProvider.TeleHearPortalNotificationsEndpoint);
            var queryParameters = GetQueryParameters();
            AppendTargetAudienceQueryParameter(targetAudience, queryParameters);
            return AppendAuthenticationUrlAndQueryParameters(urlBuilder, queryParameters);
        }

        /// <summary>
        /// Uses the same precedence as GetPatientListUrl. Both later branches read
        /// CurrentUser.Audiologist.Public.OrganizationType, so those objects must be set.
        /// </summary>
        public string GetPatientProfileUrl(string enrolledPatientId, string enrolledPatientAudiologistId, string targetAudience)
        {
            if (_firebaseUser.IsHimsaSsoUser)
            {
                return GetHimsaAuthenticatedTelehearPortalUrl(enrolledPatientId, enrolledPatientAudiologistId);
            }

            if (UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.AlrezaCloudFeatures))
            {
                string fragment;
                // The ordinal match on "patientManagement" picks the hearing aids page; any other
                // type, including null, picks the device info page.
                if (string.Equals(CurrentUser.Audiologist.Public.OrganizationType, "patientManagement", StringComparison.Ordinal))
                {
                    fragment = _endpointProvider.TeleHearPortalHearingAidsEndpointFormatFragment;
                }
                else
                {
                    fragment = _endpointProvider.TeleHearPortalPatientDeviceInfoEndpointFormatFragment;
                }
                // The fragment's {0} takes the patient id and {1} takes the audiologist id.
                string url = string.Format(CultureInfo.InvariantCulture, fragment, enrolledPatientId, enrolledPatientAudiologistId);

                return GetAlrezaAuthenticationTelehearPortalUrl(url);
            }

            string urlFormat;
            if (string.Equals(CurrentUser.Audiologist.Public.OrganizationType, "patientManagement", StringComparison.Ordinal))
            {
                urlFormat = _endpointProvider.TeleHearPortalHearingAidsEndpointFormat;
            }
            else
            {
                urlFormat = _endpointProvider.TeleHearPortalPatientDeviceInfoEndpointFormat;
            }

            // The format uses the same placeholder order as the fragment branch above.
            var urlBuilder = new StringBuilder(string.Format(CultureInfo.InvariantCulture, urlFormat, enrolledPatientId, enrolledPatientAudiologistId));
            var queryParameters = GetQueryParameters();
            urlBuilder = new StringBuilder(AppendAuthenticationUrlAndQueryParameters(urlBuilder, queryParameters));
            urlBuilder.Remove(urlBuilder.Length - 3, 3);
            return urlBuilder.ToString();
        }

        /// <summary>
        /// Appends "/login?passwordExpired=true&amp;emailAddress=" and the email to the base portal
        /// URL, with the email inserted as given.
        /// </summary>
        public string GetExpiredPasswordUrl(string email)
        {
            var urlBuilder = new StringBuilder(_endpointProvider.BaseTeleHearPortalUrl);
            urlBuilder.Append(FormattableString.Invariant($"/login?passwordExpired=true&emailAddress={email}"));
            return urlBuilder.ToString();
        }

        /// <summary>
        /// Appends "login?forgotPassword=true" to the base portal URL with no separator added, so
        /// the result depends on how the base ends.
        /// </summary>
        public string GetResetPasswordUrl()
        {
            var urlBuilder = new StringBuilder(_endpointProvider.BaseTeleHearPortalUrl);
            urlBuilder.Append(FormattableString.Invariant($"login?forgotPassword=true"));
            return urlBuilder.ToString();
        }

        /// <summary>
        /// Set only by GetAudiologistTokenWithHimsaSsoAsync from the sign-in reply and cleared by
        /// ClearCurrentUser.
        /// </summary>
        public string NoahEsPortalRegion { get; private set; }

        public string GetNoahEsPortalUrl()
        {
            // The endpoint template's {0} receives the region; with none stored, "us" is used, so
            // a null region gives the "us" portal.
            return string.Format(CultureInfo.InvariantCulture, _endpointProvider.NoahEsPortalUrl, NoahEsPortalRegion ?? "us");
        }

        /// <summary>
        /// The port is formatted into the account sign-on template through its {0} placeholder.
        /// </summary>
        public string GetGallaVikSSOAccountSignInUrl(uint port)
        {
            return string.Format(CultureInfo.InvariantCulture, _endpointProvider.GallaVikAccountSignOnUrl, port);
        }

        public string GetGallaVikSSOAccountSignOutUrl()
        {
            return _endpointProvider.GallaVikAccountSignOutUrl;
        }

        public string GetGallaVikSSOSignInUrl()
        {
            return _endpointProvider.GallaVikSignOnUrl;
        }

        public string GetTeleHearPortalRedirectUrl(string redirectEndpoint)
        {
            return _endpointProvider.BaseTeleHearPortalUrl + redirectEndpoint;
        }
        
        /// <summary>
        /// Throws a plain Exception on any non-OK status instead of returning false, so callers
        /// must catch it. A body of "true" or "false" is parsed with Json.NET.
        /// </summary>
        public async Task<bool> GetIsGallaVikSSOSupportedAsync()
        {
            StringHttpResponse httpResponse = await _httpHelper.GetAsync(_endpointProvider.IsGallaVikSSOCapable, nameof(GetIsGallaVikSSOSupportedAsync));
            if (httpResponse.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Failed to get response for is-gallavik-sso-capable endpoint");
            }

            return JsonConvert.DeserializeObject<bool>(httpResponse.Data);
        }

        /// <summary>
        /// Maps every sign-in reply to one AuthenticateUserResponse. A null body means
        /// NetworkProblem. A non-OK reply is classified by error string and status, checked in the
        /// order written, so the first match wins. An OK reply is followed by the token exchange
        /// and the building of a FirebaseUser that the caller must set as current.
        /// </summary>
        private async Task<AuthenticateUserResponse> ProcessZenrovioAuthenticationResponseAsync(ZenrovioAuthenticationResponse zenrovioAuthenticationResponse, HttpStatusCode responseStatusCode)
        {
            if (zenrovioAuthenticationResponse == null)
            {
                return new AuthenticateUserResponse(AuthenticateUserError.NetworkProblem, responseStatusCode);
            }

            if (responseStatusCode != HttpStatusCode.OK)
            {
                if (zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.InvalidCredentials)
                {
                    return new AuthenticateUserResponse(AuthenticateUserError.InvalidCredentials, responseStatusCode);
                }

                if (zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.PasswordExpired)
                {
                    return new AuthenticateUserResponse(AuthenticateUserError.PasswordExpired, responseStatusCode);
                }

                if (zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.ResetPasswordRequired)
                {
                    return new AuthenticateUserResponse(AuthenticateUserError.ChangePasswordRequired, responseStatusCode);
                }

                // The migration error is split by status: with 405 it is NoahMigrationInProgress,
                // with 403 it becomes NoahEsMigrationRequired below, and with any other status it
                // falls through to the generic checks.
                if (zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.NoahMigrationInProgress
                    && responseStatusCode == HttpStatusCode.MethodNotAllowed)
                {
                    return new AuthenticateUserResponse(AuthenticateUserError.NoahMigrationInProgress, responseStatusCode);
                }

                if ((zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.NoahMigrationInProgress
                    || zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.HimsaAdminRequired)
                    && responseStatusCode == HttpStatusCode.Forbidden)
                {
                    return new AuthenticateUserResponse(AuthenticateUserError.NoahEsMigrationRequired, responseStatusCode);
                }

                if (zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.NoahMigratedUser)
                {
                    return new AuthenticateUserResponse(AuthenticateUserError.MigratedUser, responseStatusCode);
                }

                // Status-only checks come after all the error strings. A 400 with an unmatched
                // error gives AccountNotVerified, while a 400 with the invalid-credentials error
                // still gave InvalidCredentials above.
                if (responseStatusCode == HttpStatusCode.BadRequest
                    || zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.EmailNotConfirmed)
                {
                    return new AuthenticateUserResponse(AuthenticateUserError.AccountNotVerified, responseStatusCode);
                }
                
                // A 401 with no recognised error is treated as a lockout; every remaining failure
                // becomes NetworkProblem.
                if (responseStatusCode == HttpStatusCode.Unauthorized
                    || zenrovioAuthenticationResponse.Error == ZenrovioAuthenticationResponseErrors.AccountLockout)
                {
                    return new AuthenticateUserResponse(AuthenticateUserError.AccountLockOut, responseStatusCode);
                }
                return new AuthenticateUserResponse(AuthenticateUserError.NetworkProblem, responseStatusCode);
            }

            // An OK reply still fails as NetworkProblem if the access token cannot be exchanged
            // for a non-empty ID token.
            var accessTokenResponse = await GetFirebaseAuthenticationToken(zenrovioAuthenticationResponse.AccessToken).ConfigureAwait(false);
            if (string.IsNullOrEmpty(accessTokenResponse?.IdToken))
            {
                _logger.Info($"{nameof(AuthenticateUserWithEmailAndPasswordAsync)} - Failed to get Google access token");
                return new AuthenticateUserResponse(AuthenticateUserError.NetworkProblem, responseStatusCode);
            }

            // The refresh token comes from the sign-in reply, and the ID token and its lifetime
            // come from the exchange. A missing role id becomes an empty string so NoahEsRole is
            // always built.
            var user = new FirebaseUser(zenrovioAuthenticationResponse.Id, accessTokenResponse.IdToken, zenrovioAuthenticationResponse.RefreshToken,
                        accessTokenResponse.ExpiresIn, zenrovioAuthenticationResponse.Name)
            {
                AccountVerified = zenrovioAuthenticationResponse.AccountValidated,
                AudiologistAuthenticationToken = zenrovioAuthenticationResponse.AccessToken,
                EmailAddress = zenrovioAuthenticationResponse.Email,
                HimsaLoginResponseId = zenrovioAuthenticationResponse.LoginResponseId,
                HimsaRefreshToken = zenrovioAuthenticationResponse.HimsaRefreshToken,
                HimsaToken = zenrovioAuthenticationResponse.HimsaToken,
                HimsaIdToken = zenrovioAuthenticationResponse.HimsaIdToken,
                HimsaTenantId = zenrovioAuthenticationResponse.HimsaTenantId,
                NoahEsRole = new NoahEsRole(zenrovioAuthenticationResponse.NoahRoleId ?? string.Empty),
                NoahEsOrganizationId = zenrovioAuthenticationResponse.OrganizationId,
                NoahEsUserId = zenrovioAuthenticationResponse.NoahUserId
            };
            
            // Only the GallaVik sign-in passes this subtype. Its username and token were copied
            // onto the response by the caller, because the service response does not carry them.
            if (zenrovioAuthenticationResponse is GallaVikSSOAuthenticationResponse gallaVikSSOResponse)
            {
                // Marks the user as a GallaVik user; GetAlrezaAuthenticationTelehearPortalUrl
                // later reads the stored username.
                user.GallaVikUserName = gallaVikSSOResponse.GallaVikUserName;
                user.GallaVikToken = gallaVikSSOResponse.GallaVikToken;
                user.IsGallaVikSSOUser = true;
            }

            return new AuthenticateUserResponse(user, responseStatusCode);
        }

        /// <summary>
        /// Exchanges an audiologist access token for the ID token used by data calls. On OK the
        /// exchange reply is parsed. For China endpoints the same body is parsed a second time as
        /// CloudCoreApiAccessToken, and its AccessToken replaces IdToken. Any other status returns
        /// null, which callers treat as a failed exchange.
        /// </summary>
        private async Task<ExchangeAuthForGoogleAuthResponse> GetFirebaseAuthenticationToken(string zenrovioAuthToken)
        {
            string requestJson = CloudJsonProvider.GetJsonForGetFirebaseAuthenticationTokenEndpoint(zenrovioAuthToken, _endpointProvider.IsUsingChinaEndpoints);
            StringHttpResponse httpResponse = await _httpHelper
                .PostAsync(_endpointProvider.GetFirebaseAuthenticationTokenEndpoint, requestJson, nameof(GetFirebaseAuthenticationToken)).ConfigureAwait(false);

            if (httpResponse.HttpStatusCode == HttpStatusCode.OK)
            {
                var response = DeserializeObject<ExchangeAuthForGoogleAuthResponse>(httpResponse.Data, nameof(GetFirebaseAuthenticationToken));
                if (_endpointProvider.IsUsingChinaEndpoints)
                {
                    response.IdToken = DeserializeObject<CloudCoreApiAccessToken>(httpResponse.Data, nameof(GetFirebaseAuthenticationToken)).AccessToken;
                }

                // The log names the current user, which during a first sign-in is still the
                // previous or empty user and not the one being signed in.
                _logger.Info($"{nameof(GetFirebaseAuthenticationToken)} - Success Getting third party access token for {_firebaseUser?.UserID}");
                return response;
            }

            _logger.Info($"{nameof(GetFirebaseAuthenticationToken)} - Failed Getting third party access token for {_firebaseUser?.UserID}");
            return null;
        }

        /// <summary>
        /// Throws InvalidOperationException without a login response id. Without an audiologist
        /// token the user is sent to enrollment. Otherwise the login URL is returned, with a
        /// redirect added only when both ids are non-null.
        /// </summary>
        private string GetHimsaAuthenticatedTelehearPortalUrl(string enrolledPatientId = null, string enrolledPatientAudiologistId = null)
        {
            if (string.IsNullOrEmpty(_firebaseUser.HimsaLoginResponseId))
            {
                throw new InvalidOperationException("Missing Himsa login response ID.");
            }

            if (string.IsNullOrEmpty(_firebaseUser.AudiologistAuthenticationToken))
            {
                return string.Format(CultureInfo.InvariantCulture, _endpointProvider.TeleHearPortalHimsaEnrollmentEndpoint, _firebaseUser.HimsaLoginResponseId);
            }

            var url = string.Format(CultureInfo.InvariantCulture, _endpointProvider.TeleHearPortalHimsaLoginEndpoint,
                _firebaseUser.HimsaLoginResponseId);

            if (enrolledPatientId != null && enrolledPatientAudiologistId != null)
            {
                // The redirect path is URL-encoded as one value: ids "p1" and "a1" give
                // "?redirectUrl=%2fportal%2fpatients%2fp1%2fengage%2fa1", since HttpUtility writes
                // lowercase hex.
                var urlEncodedPath = "?redirectUrl=" + HttpUtility.UrlEncode(string.Format(CultureInfo.InvariantCulture,
                    "/portal/patients/{0}/engage/{1}", enrolledPatientId, enrolledPatientAudiologistId));
                url += urlEncodedPath;
            }
            return url;
        }

        /// <summary>
        /// The username, refresh token and redirect are each added only when non-empty, and the
        /// collection encodes their values. With none of them, the bare authentication endpoint is
        /// returned without a trailing "?".
        /// </summary>
        private string GetAlrezaAuthenticationTelehearPortalUrl(string redirectUrl = null)
        {
            var queryParameters = GetQueryParameters();
            if (!string.IsNullOrEmpty(_firebaseUser.GallaVikUserName))
            {
                queryParameters.Add("username", _firebaseUser.GallaVikUserName);
            }

            if (!string.IsNullOrEmpty(_firebaseUser.AuthenticationRefreshToken))
            {
                queryParameters.Add("token", _firebaseUser.AuthenticationRefreshToken);
            }

            if (!string.IsNullOrEmpty(redirectUrl))
            {
                queryParameters.Add("redirectUrl", redirectUrl);
            }

            if (queryParameters.Count > 0)
            {
                return _endpointProvider.TeleHearPortalAuthenticationEndpoint + "?" + queryParameters.ToString();
            }

            return _endpointProvider.TeleHearPortalAuthenticationEndpoint;
        }

        /// <summary>
        /// Returns null instead of throwing when Json.NET rejects the text, and logs the failure
        /// with the caller's name. CallerMemberName fills that name in when a call site passes
        /// none. Only JsonException is caught, so other exceptions reach the caller.
        /// </summary>
        private T DeserializeObject<T>(string json, [CallerMemberName] string callerName = null) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException ex)
            {
                _logger.Info($"{callerName} - Failed to parse response. {ex}");
                return null;
            }
        }

        /// <summary>
        /// Same null-on-failure rule for anonymous types; the template instance only gives the
        /// shape to bind.
        /// </summary>
        private T DeserializeAnonymousType<T>(string json, T anonymousTypeObject, [CallerMemberName] string callerName = null) where T : class
        {
            try
            {
                return JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
            }
            catch (JsonException ex)
            {
                _logger.Info($"{callerName} - Failed to parse response. {ex}");
                return null;
            }
        }

        /// <summary>
        /// Builds the target URL first. An unauthenticated user gets it directly. Otherwise it is
        /// wrapped in the authentication endpoint with email, authToken and a redirectUrl, so the
        /// portal signs the user in and then opens the target.
        /// </summary>
        private string AppendAuthenticationUrlAndQueryParameters(StringBuilder urlBuilder, NameValueCollection queryParameters)
        {
            var redirectUrl = AppendQueryParametersToUrl(urlBuilder, queryParameters);

            if (CurrentUser.AuthenticationStatus != CloudAuthenticationStatus.Authenticated)
            {
                return redirectUrl;
            }

            var authenticationEndpointUrlBuilder = new StringBuilder(_endpointProvider.TeleHearPortalAuthenticationEndpoint);
            var authenticationQueryParameters = GetQueryParameters();
            authenticationQueryParameters.Add("email", CurrentUser.EmailAddress);
            authenticationQueryParameters.Add("authToken", CurrentUser.AudiologistAuthenticationToken);

            // The redirect is "/" followed by the target with every occurrence of the base portal
            // URL removed, so it becomes a path on the portal rather than a full URL.
            var returnPath = $"/{redirectUrl.Replace(_endpointProvider.BaseTeleHearPortalUrl, "")}";
            authenticationQueryParameters.Add("redirectUrl", returnPath);


            return AppendQueryParametersToUrl(authenticationEndpointUrlBuilder, authenticationQueryParameters);
        }

        /// <summary>
        /// An empty or null audience adds nothing, so the URL carries no empty targetAudience
        /// parameter.
        /// </summary>
        private static void AppendTargetAudienceQueryParameter(string targetAudience, NameValueCollection queryParameters)
        {
            if (string.IsNullOrEmpty(targetAudience))
            {
                return;
            }

            queryParameters.Add("targetAudience", targetAudience);
        }

        /// <summary>
        /// Adds the current user's UserID as "audiologistId" only when it is non-empty.
        /// </summary>
        private void AppendAudiologistIdQueryParameter(NameValueCollection queryParameters)
        {
            var audiologistId = CurrentUser.UserID;
            if (string.IsNullOrEmpty(audiologistId))
            {
                return;
            }

            queryParameters.Add("audiologistId", audiologistId);
        }

        /// <summary>
        /// ParseQueryString on an empty string returns the HttpUtility collection type, whose
        /// ToString writes URL-encoded "key=value&amp;key=value" text; a plain NameValueCollection
        /// would not.
        /// </summary>
        private static NameValueCollection GetQueryParameters()
        {
            return HttpUtility.ParseQueryString(string.Empty);
        }

        private static string AppendQueryParametersToUrl(StringBuilder urlBuilder, NameValueCollection queryParameters)
        {
            // HttpUtility's encoding leaves apostrophes as they are, so they are escaped to %27
            // here. The "?" is appended even when the collection is empty.
            string encodedQueryParameters = queryParameters.ToString().Replace("'", "%27");
            urlBuilder.Append("?");
            urlBuilder.Append(encodedQueryParameters);

            return urlBuilder.ToString();
        }

        /// <summary>
        /// A null map clears the helper's canned responses. Otherwise each Endpoint key becomes its
        /// URL, and the whole set replaces what the helper held. Two keys resolving to the same URL
        /// would make Dictionary.Add throw.
        /// </summary>
        public void ApplyMockResponses(Dictionary<Endpoint, StringHttpResponse> mockResponses)
        {
            if (mockResponses == null)
            {
                _httpHelper.ApplyMockResponses(null);
                return;
            }

            var endpointMockResponses = new Dictionary<string, StringHttpResponse>();

            foreach (var mockResponse in mockResponses)
            {                
                endpointMockResponses.Add(GetEndpointUrl(mockResponse.Key), mockResponse.Value);
            }

            _httpHelper.ApplyMockResponses(endpointMockResponses);
        }

        /// <summary>
        /// Only three Endpoint values have a URL here; any other value throws
        /// ArgumentOutOfRangeException, so ApplyMockResponses rejects the whole map.
        /// </summary>
        private string GetEndpointUrl(Endpoint endpoint)
        {
            string url;
            switch (endpoint)
            {
                case Endpoint.SetCustomPresets:
                    url = _endpointProvider.UpdateCustomMemoriesEndpoint;
                    break;
                case Endpoint.GetCustomPresetsList:
                    url = _endpointProvider.GetCustomMemoriesForPatientEndpoint;
                    break;
                case Endpoint.GetPatientByOfficeSystemId:
                    url = _endpointProvider.GetPatientByOfficeSystemIdEndpoint;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(endpoint));
            }

            return url;
        }
    }
}
