/*
 * Builds the remote URLs the client calls, choosing hosts from a DatabaseEnvironment value at
 * construction. The constructor sets the China flag and then passes per-environment name fragments
 * to InitializeEndpoints. That method runs the authentication, email-function, cloud-function,
 * portal and remaining builders in a fixed order. Each builder formats a base-address template
 * with a fragment and appends resource paths. The builders branch on IsUsingChinaEndpoints, so
 * that flag is shared state and must be set before they run. Results are stored in privately
 * settable string properties that callers read afterwards.
 */
using ProFit.Resources.GlobalResources;
using System.ComponentModel;
using System.Globalization;
using DatabaseEnvironment = ProFit.RemoteProgramming.Data.Enums.DatabaseEnvironment;

namespace ProFit.RemoteProgramming.Data.Firebase
{
	public class CloudEndpointProvider
	{
		/// <summary>
		/// Selects the China branch in the builders. The constructor assigns it before calling
		/// InitializeEndpoints; if that assignment came after the call, China environments would be
		/// built from the non-China templates.
		/// </summary>
		public bool IsUsingChinaEndpoints { get; private set; }

		/// <summary>
		/// Root portal address, for example develop.clinicportal.example for Develop when
		/// PROFIT_CLOUD_URL is unset. Every portal endpoint below is this string followed by a
		/// path.
		/// </summary>
		public string BaseTeleHearPortalUrl { get; private set; }

		public string SignInEndpoint { get; private set; }

		public string SignInWithTokenEndpoint { get; private set; }

		public string RefreshAuthenticationEndpoint { get; private set; }

		public string VerifyEmailEndpoint { get; private set; }

		public string ChangePasswordEndpoint { get; private set; }

		public string SignOutEndpoint { get; private set; }

		public string HimsaSignOutEndpoint { get; private set; }

		public string HimsaSignInEndpoint { get; private set; }

		public string GetHimsaAppConnectionEndpoint { get; private set; }

		public string RefreshHimsaTokenEndpoint { get; private set; }

		public string SetAccountLanguageEndpoint { get; private set; }

		/// <summary>
		/// Set by the authentication builder outside China and by the cloud-function builder in
		/// China, so its host and path differ by region.
		/// </summary>
		public string GetFirebaseAuthenticationTokenEndpoint { get; private set; }

		public string SignInWithHimsaSsoTokenEndpoint { get; private set; }

		/// <summary>
		/// Despite its name, this holds a URL, not an identifier.
		/// </summary>
		public string SignInWithHimsaSsoLoginResponseId { get; private set; }

		public string TeleHearPortalSignUpEndpoint { get; private set; }

		public string TeleHearPortalAuthenticationEndpoint { get; private set; }

		/// <summary>
		/// This holds the path alone; the full endpoint below is BaseTeleHearPortalUrl followed by
		/// this path.
		/// </summary>
		public string TeleHearPortalNotificationsEndpointFragment { get; private set; }

		public string TeleHearPortalNotificationsEndpoint { get; private set; }

		public string TeleHearPortalHimsaEnrollmentEndpoint { get; private set; }

		public string TeleHearPortalHimsaLoginEndpoint { get; private set; }

		/// <summary>
		/// Carries {0} and {1} placeholders that a caller fills with string.Format. The full format
		/// below keeps the same placeholders after the base address.
		/// </summary>
		public string TeleHearPortalHearingAidsEndpointFormatFragment { get; private set; }

		public string TeleHearPortalHearingAidsEndpointFormat { get; private set; }

		public string TeleHearPortalPatientDeviceInfoEndpointFormatFragment { get; private set; }

		public string TeleHearPortalPatientDeviceInfoEndpointFormat { get; private set; }

		public string GetRemoteProgrammingInviteCodeEndpoint { get; private set; }

		public string SetEmailVerifiedEndpoint { get; private set; }

		public string SetEmailNotificationLanguageEndpoint { get; private set; }

		public string GetAudiologistEndpoint { get; private set; }

		public string GetRemoteProgrammingSessionTokenEndpoint { get; private set; }

		public string SendTwilioSmsEndpoint { get; private set; }

		public string TwilioCheckPhoneInfoEndpoint { get; private set; }

		public string GetRemoteProgrammingCodeByOfficeSystemIdEndpoint { get; private set; }

		public string GetPatientByOfficeSystemIdEndpoint { get; private set; }

		public string GetCustomMemoriesForPatientEndpoint { get; private set; }

		public string UpdateCustomMemoriesEndpoint { get; private set; }

		public string GetPatientDataEndpoint { get; private set; }

		public string ProFitSelfCheckEndpoint { get; private set; }

		/// <summary>
		/// Assigned the raw template, so unless PROFIT_CLOUD_URL is set it still contains an
		/// unfilled {0}.
		/// </summary>
		public string NoahEsPortalUrl { get; private set; }

		/// <summary>
		/// Ends in a port={0} query; the placeholder is left for the caller to format with the
		/// port.
		/// </summary>
		public string GallaVikAccountSignOnUrl { get; private set; }

		public string GallaVikAccountSignOutUrl { get; private set; }

		public string GallaVikSignOnUrl { get; private set; }

		/// <summary>
		/// Holds an endpoint URL string, not a boolean.
		/// </summary>
		public string IsGallaVikSSOCapable { get; private set; }

		public string GetNoahESPatientDataEndpoint { get; private set; }

		/// <summary>
		/// Maps each environment to four fragments: the old-format project name, the new-format
		/// auth host prefix, the cloud-function project name and the portal subdomain. The China
		/// cases pass null for the new-format name because the China authentication branch never
		/// reads it.
		/// </summary>
		public CloudEndpointProvider(DatabaseEnvironment databaseEnvironment)
		{
			IsUsingChinaEndpoints = false;

			switch (databaseEnvironment)
			{
				case DatabaseEnvironment.Develop:
					InitializeEndpoints("develop-project-id", "develop.", "engage-develop-project-id", "develop");
					return;
				case DatabaseEnvironment.Integration:
					InitializeEndpoints("integration-project-id", "integration.", "engage-integration-project-id", "integration");
					return;
				case DatabaseEnvironment.Qa:
					InitializeEndpoints("qa-project-id", "qa.", "engage-qa-project-id", "qa");
					return;
				case DatabaseEnvironment.Stage:
					InitializeEndpoints("stage-project-id", "stage.", "engage-stage-project-id", "stage");
					return;
				case DatabaseEnvironment.Production:
					// Production passes empty fragments, so the templates give bare hosts such as
					// auth.clinicportal.example and clinicportal.example, with no environment
					// prefix.
					InitializeEndpoints("production-project-id", string.Empty, "engage-production-project-id", string.Empty);
					return;
				case DatabaseEnvironment.ChinaDevelop:
					// This assignment must come before InitializeEndpoints, whose builders branch
					// on this flag.
					IsUsingChinaEndpoints = true;
					InitializeEndpoints("-develop", null, "-develop", "develop");
					return;
				case DatabaseEnvironment.ChinaIntegration:
					IsUsingChinaEndpoints = true;
					InitializeEndpoints("-integration", null, "-integration", "integration");
					return;
				case DatabaseEnvironment.ChinaStage:
					IsUsingChinaEndpoints = true;
					InitializeEndpoints("-stage", null, "-stage", "stage");
					return;
				case DatabaseEnvironment.ChinaProduction:
					IsUsingChinaEndpoints = true;
					// China production uses empty suffixes, which give hosts such as
					// authservice.clinicportal-cn.example.
					InitializeEndpoints("", null, "", "");
					return;
				default:
					// Any value not listed, including an undefined integer cast to the enum, stops
					// construction here.
					throw new InvalidEnumArgumentException("databaseEnvironment");
			}
		}

		/// <summary>
		/// The portal name goes to two builders. The cloud-function builder prefixes its own copy
		/// with a dash for the api host. The portal builder still receives the original value,
		/// because the string parameter is passed by value.
		/// </summary>
		private void InitializeEndpoints(string oldFormatAuthenticationProjectName, string newFormatAuthenticationProjectName, string cloudFunctionProjectName, string teleHearPortalProjectName)
		{
			InitializeAuthenticationEndpoints(oldFormatAuthenticationProjectName, newFormatAuthenticationProjectName);
			InitializeThriveCloudFunctions(oldFormatAuthenticationProjectName);
			InitializeCloudFunctionEndpoints(cloudFunctionProjectName, teleHearPortalProjectName);
			InitializeTeleHearPortalEndpoints(teleHearPortalProjectName);
			InitializeNoahEsEndpoints();
		}

		/// <summary>
		/// China hosts are built from the old-format name and the other hosts from the new-format
		/// name. Both branches share the same resource paths, so the shared Himsa and GallaVik
		/// endpoints below can follow either base.
		/// </summary>
		private void InitializeAuthenticationEndpoints(string oldFormatProjectName, string newFormatProjectName)
		{
			string authenticationApiBaseUrl;
			const string authResourceBasePath = "api/v2/Accounts/";
			const string noahEsResourceBasePath = "api/v2/noahes/";

			// For Develop, the non-China branch formats "develop." into the template to give the
			// host develop.auth.clinicportal.example, so SignInEndpoint ends in
			// /api/v2/Accounts/SignIn. ChinaDevelop instead formats "-develop" into the China
			// template, giving authservice-develop.clinicportal-cn.example.
			if (IsUsingChinaEndpoints)
			{
				authenticationApiBaseUrl = string.Format(CultureInfo.InvariantCulture, ChinaBaseAuthenticationUrlFormat, oldFormatProjectName);
				SignInEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignIn";
				SignInWithTokenEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignInAuthenticatedUser";
				RefreshAuthenticationEndpoint = authenticationApiBaseUrl + authResourceBasePath + "RefreshToken";
				ChangePasswordEndpoint = authenticationApiBaseUrl + authResourceBasePath + "ChangePassword";
				// ResetPassword is joined directly to the base address, without the
				// api/v2/Accounts/ path used by the others.
				VerifyEmailEndpoint = authenticationApiBaseUrl + "ResetPassword";
				SignOutEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignOut";
				SetAccountLanguageEndpoint = authenticationApiBaseUrl + authResourceBasePath + "UpdateProfileInformation";
			}
			else
			{
				authenticationApiBaseUrl = string.Format(CultureInfo.InvariantCulture, BaseAuthenticationUrlFormat, newFormatProjectName);
				SignInEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignIn";
				SignInWithTokenEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignInAuthenticatedUser";
				RefreshAuthenticationEndpoint = authenticationApiBaseUrl + authResourceBasePath + "RefreshToken";
				ChangePasswordEndpoint = authenticationApiBaseUrl + authResourceBasePath + "ChangePassword";
				VerifyEmailEndpoint = authenticationApiBaseUrl + "ResetPassword";
				SignOutEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignOut";
				SetAccountLanguageEndpoint = authenticationApiBaseUrl + authResourceBasePath + "UpdateProfileInformation";

				// Only the non-China branch sets this here. It uses the cloud-function host built
				// from the old-format name, for example
				// us-central1-develop-project-id.cloudfunctions.net/getIdToken.
				GetFirebaseAuthenticationTokenEndpoint = string.Format(CultureInfo.InvariantCulture, BaseCloudFunctionUrlFormat, oldFormatProjectName) + "getIdToken";
			}

			// These use whichever base the branch above picked, so the SSO and account paths
			// switch region along with it.
			SignInWithHimsaSsoTokenEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignIn/himsa/fittingSoftware";
			SignInWithHimsaSsoLoginResponseId = authenticationApiBaseUrl + authResourceBasePath + "SignIn/himsa-login-response";
			HimsaSignInEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignIn/himsa";
			HimsaSignOutEndpoint = authenticationApiBaseUrl + authResourceBasePath + "SignOut/himsa";
			RefreshHimsaTokenEndpoint = authenticationApiBaseUrl + authResourceBasePath + "RefreshToken/himsa";
			GetHimsaAppConnectionEndpoint = authenticationApiBaseUrl + noahEsResourceBasePath + "getAppConnection";

			GallaVikAccountSignOnUrl = authenticationApiBaseUrl + "api/v2/alreza-accounts/SignIn/alreza?port={0}";
			GallaVikAccountSignOutUrl = authenticationApiBaseUrl + "api/v2/alreza-accounts/logout";
			GallaVikSignOnUrl = authenticationApiBaseUrl + "api/v2/alreza-accounts/SignIn/alreza-login-response";
		}

		/// <summary>
		/// This method is public, so calling it again overwrites only the two email endpoints. It
		/// has no China branch: the non-China cloud-function template is formatted with the
		/// old-format name for every environment.
		/// </summary>
		public void InitializeThriveCloudFunctions(string projectName)
		{
			string cloudFunctionsBaseUrl = string.Format(CultureInfo.InvariantCulture, BaseCloudFunctionUrlFormat, projectName);
			SetEmailVerifiedEndpoint = cloudFunctionsBaseUrl + "inspireSetAudiologistEmailVerifiedFS";
			SetEmailNotificationLanguageEndpoint = cloudFunctionsBaseUrl + "inspireSetAudiologistEmailLanguageFS";
		}

		private void InitializeCloudFunctionEndpoints(string projectName, string teleHearPortalProjectName)
		{
			// In China, all of these except the patient list go under the functions host plus
			// api/v1/, for example functions-develop.clinicportal-cn.example/api/v1/send-sms. The
			// access-token endpoint is also placed there; the patient list sits under
			// api/NoahES/Patients at the host root.
			if (IsUsingChinaEndpoints)
			{
				var cloudFunctionsBaseUrl = string.Format(CultureInfo.InvariantCulture, ChinaBaseCloudFunctionUrlFormat, projectName);
				var cloudJsonProviderApiBaseUrl = cloudFunctionsBaseUrl + "api/v1/";
				GetRemoteProgrammingSessionTokenEndpoint = cloudJsonProviderApiBaseUrl + "getVonageSessionInformationForProFit";
				SendTwilioSmsEndpoint = cloudJsonProviderApiBaseUrl + "send-sms";
				TwilioCheckPhoneInfoEndpoint = cloudJsonProviderApiBaseUrl + "check-phone-info";
				GetRemoteProgrammingInviteCodeEndpoint = cloudJsonProviderApiBaseUrl + "generateRemoteProgrammingInviteCode";
				GetRemoteProgrammingCodeByOfficeSystemIdEndpoint = cloudJsonProviderApiBaseUrl + "getRemoteProgrammingCodeByOfficeSystemId";
				GetPatientByOfficeSystemIdEndpoint = cloudJsonProviderApiBaseUrl + "getConnectedAudiologistMetadataByOfficeSystemId";
				GetAudiologistEndpoint = cloudJsonProviderApiBaseUrl + "getAudiologistInformation";

				GetCustomMemoriesForPatientEndpoint = cloudJsonProviderApiBaseUrl + "getCustomMemoriesForPatient";
				UpdateCustomMemoriesEndpoint = cloudJsonProviderApiBaseUrl + "updateCustomMemories";
				GetPatientDataEndpoint = cloudJsonProviderApiBaseUrl + "getHearingAidDataForPatient";
				ProFitSelfCheckEndpoint = cloudJsonProviderApiBaseUrl + "proFitSelfCheck";
				GetFirebaseAuthenticationTokenEndpoint = cloudJsonProviderApiBaseUrl + "tokens/access-token";

				IsGallaVikSSOCapable = cloudJsonProviderApiBaseUrl + "is-gallavik-sso-capable";

				GetNoahESPatientDataEndpoint = cloudFunctionsBaseUrl + "api/NoahES/Patients";
			}
			else
			{
				string cloudFunctionsBaseUrl = string.Format(CultureInfo.InvariantCulture, BaseCloudFunctionUrlFormat, projectName);

				// Only a non-empty name gets the dash: "develop" becomes "-develop", giving the
				// host api-develop.clinicportal.example. Production's empty name gives
				// api.clinicportal.example with no stray dash.
				if (!string.IsNullOrEmpty(teleHearPortalProjectName))
				{
					teleHearPortalProjectName = "-" + teleHearPortalProjectName;
				}

				string newApiBaseUrl = string.Format(CultureInfo.InvariantCulture, NewCloudApiFormat, teleHearPortalProjectName);
				string newApiCloudJsonProviderBaseUrl = newApiBaseUrl + "api/v1/";

				// Endpoints are split across two hosts. Most use the per-project cloud-function
				// host, while invite-code generation, custom-memory updates, the SSO-capability
				// check and the patient list use the api host.
				GetRemoteProgrammingSessionTokenEndpoint = cloudFunctionsBaseUrl + "getVonageSessionInformationForProFit";
				SendTwilioSmsEndpoint = cloudFunctionsBaseUrl + "sendTwilioSMS";
				TwilioCheckPhoneInfoEndpoint = cloudFunctionsBaseUrl + "twilioCheckPhoneInfo";
				GetRemoteProgrammingInviteCodeEndpoint = newApiCloudJsonProviderBaseUrl + "generateRemoteProgrammingInviteCode";
				GetRemoteProgrammingCodeByOfficeSystemIdEndpoint = cloudFunctionsBaseUrl + "getRemoteProgrammingCodeByOfficeSystemId";
				GetPatientByOfficeSystemIdEndpoint = cloudFunctionsBaseUrl + "getConnectedAudiologistMetadataByOfficeSystemId";
				GetAudiologistEndpoint = cloudFunctionsBaseUrl + "getAudiologistInformation";
				GetCustomMemoriesForPatientEndpoint = cloudFunctionsBaseUrl + "getCustomMemoriesForPatient";
				UpdateCustomMemoriesEndpoint = newApiCloudJsonProviderBaseUrl + "updateCustomMemories";
				GetPatientDataEndpoint = cloudFunctionsBaseUrl + "getHearingAidDataForPatient";
				ProFitSelfCheckEndpoint = cloudFunctionsBaseUrl + "proFitSelfCheck";

				IsGallaVikSSOCapable = newApiCloudJsonProviderBaseUrl + "is-gallavik-sso-capable";
				GetNoahESPatientDataEndpoint = newApiBaseUrl + "api/NoahES/Patients";				
			}
		}

		private void InitializeTeleHearPortalEndpoints(string projectName)
		{
			if (IsUsingChinaEndpoints)
			{
				// {1} becomes "." only when a project name exists. "develop" gives
				// develop.clinicportal-cn.example, while an empty name gives
				// clinicportal-cn.example with no leading dot.
				BaseTeleHearPortalUrl = string.Format(CultureInfo.InvariantCulture, ChinaBaseTeleHearPortalUrlFormat, projectName, (string.IsNullOrEmpty(projectName) ? string.Empty : "."));
			}
			else
			{
				BaseTeleHearPortalUrl = string.Format(CultureInfo.InvariantCulture, BaseTeleHearPortalUrlFormat, projectName, (string.IsNullOrEmpty(projectName) ? string.Empty : "."));
			}
		
			TeleHearPortalSignUpEndpoint = BaseTeleHearPortalUrl + "enrollment/admin-setup";

			// The feature setting is read only here, during construction, and the chosen path is
			// stored. A later change to that setting therefore needs a new provider to take
			// effect.
			if (UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.AlreZaSSOEnabled))
			{
				TeleHearPortalAuthenticationEndpoint = BaseTeleHearPortalUrl + "login/authenticate-alreza";
			}
			else
			{
				TeleHearPortalAuthenticationEndpoint = BaseTeleHearPortalUrl + "authenticate-user";
			}

			// Read/Pull Notifications
			TeleHearPortalNotificationsEndpointFragment = "portal/notifications";
			TeleHearPortalNotificationsEndpoint = BaseTeleHearPortalUrl + TeleHearPortalNotificationsEndpointFragment;

			// {0} is left for the caller to format, as in the login endpoint below.
			TeleHearPortalHimsaEnrollmentEndpoint = BaseTeleHearPortalUrl + "enrollment/himsa/{0}";
			TeleHearPortalHimsaLoginEndpoint = BaseTeleHearPortalUrl + "login/authenticate-himsa/{0}";

			TeleHearPortalHearingAidsEndpointFormatFragment = "portal/patients/{0}/engage/{1}/hearing-aids";
			TeleHearPortalHearingAidsEndpointFormat = BaseTeleHearPortalUrl + TeleHearPortalHearingAidsEndpointFormatFragment;

			TeleHearPortalPatientDeviceInfoEndpointFormatFragment = "portal/patients/{0}/engage/device-info/{1}";
			TeleHearPortalPatientDeviceInfoEndpointFormat = BaseTeleHearPortalUrl + TeleHearPortalPatientDeviceInfoEndpointFormatFragment;
		}

		void InitializeNoahEsEndpoints()
		{
			NoahEsPortalUrl = NoahEsPortalUrlFormat;
		}

		#region ProFit Resources		

		/// <summary>
		/// PROFIT_CLOUD_URL, where set, names the one host that every base address below stands on (the cloud
		/// stand-in on this machine); unset, the addresses stay as written.
		/// </summary>
		private static string CloudUrl => Environment.GetEnvironmentVariable("PROFIT_CLOUD_URL") is { Length: > 0 } url ? url.TrimEnd('/') + "/" : null;

		/// <summary>
		/// Each template reads CloudUrl on every access, but the builders read them only during
		/// construction, so the variable's value at that moment decides all addresses. When
		/// CloudUrl is set, the template has no placeholders, so string.Format returns it unchanged
		/// and the project names are dropped. Trailing slashes are trimmed and exactly one is added
		/// back, so the paths appended later join cleanly.
		/// </summary>
		private static string BaseAuthenticationUrlFormat => CloudUrl ?? "https://{0}auth.clinicportal.example/";

		private static string BaseCloudFunctionUrlFormat => CloudUrl ?? "https://us-central1-{0}.cloudfunctions.net/";

		/// <summary>
		/// {1} is the separator dot supplied by the portal builder, and it is empty for a blank
		/// project name.
		/// </summary>
		private static string BaseTeleHearPortalUrlFormat => CloudUrl ?? "https://{0}{1}clinicportal.example/";

		private static string ChinaBaseCloudFunctionUrlFormat => CloudUrl ?? "https://functions{0}.clinicportal-cn.example/";
		private static string ChinaBaseAuthenticationUrlFormat => CloudUrl ?? "https://authservice{0}.clinicportal-cn.example/";

		private static string NewCloudApiFormat => CloudUrl ?? "https://api{0}.clinicportal.example/";

		private static string ChinaBaseTeleHearPortalUrlFormat => CloudUrl ?? "https://{0}{1}clinicportal-cn.example/";

		private static string NoahEsPortalUrlFormat => CloudUrl ?? "https://portal.{0}.noah-es.com";
		
		#endregion
	}
}
