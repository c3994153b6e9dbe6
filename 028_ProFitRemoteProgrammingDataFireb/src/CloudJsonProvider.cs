/*
 * Builds the JSON request bodies for the cloud endpoints by filling an anonymous object and
 * serializing it with Json.NET. Each key is the anonymous member name exactly as written, so the
 * spelling and casing in these initializers are the wire format. Many methods take an
 * isUsingChinaEndpoints flag that picks one of two body shapes, matching the region split in
 * CloudEndpointProvider. In most split methods the China shape leaves out authtoken and uses
 * camelCase keys where the other shape uses all-lowercase ones. Under default settings, a null
 * argument is written as a JSON null rather than left out. The methods keep no state and can be
 * called in any order.
 */
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;

namespace ProFit.RemoteProgramming.Data.Firebase
{
	public static class CloudJsonProvider
	{
        #region ProFit Remote Programming Cloud JSON

		/// <summary>
		/// Paired with the invariant culture, so dates come out as four-digit year, two-digit month
		/// and two-digit day whatever the machine's culture, calendar or digit settings.
		/// </summary>
		private const string DateFormat = "yyyy-MM-dd";

		public static string GetJsonForSignInEndpoint(string email, string password)
		{
			var data = new
			{
				email = email,
				password = password
			};

			return JsonConvert.SerializeObject(data);
		}

		public static string GetJsonForSignInWithTokenEndpoint(string authenticationToken)
		{
			var data = new
			{
				authtoken = authenticationToken
			};

			return JsonConvert.SerializeObject(data);
		}

		public static string GetJsonForSignInWithHimsaSsoTokenEndpoint(string himsaSsoAuthenticationToken, string himsaRefreshToken)
		{
			var data = new
			{
				himsaSSOAuthToken = himsaSsoAuthenticationToken,
				himsaRefreshToken = himsaRefreshToken
			};

			return JsonConvert.SerializeObject(data);
		}

		public static string GetJsonForRefreshHimsaTokenEndpoint(string himsaRefreshToken, string himsaEmail)
		{
			var data = new
			{
				himsaEmail = himsaEmail,
				himsaRefreshToken = himsaRefreshToken
			};

			return JsonConvert.SerializeObject(data);
		}

		public static string GetJsonForSignInWithHimsaSsoEndpoint(string loginResponseId)
		{
			var data = new
			{
				loginResponseId = loginResponseId
			};

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// The two shapes differ only in key casing: authToken in China and authtoken elsewhere.
		/// Json.NET writes names verbatim, so this branch alone decides which casing is sent.
		/// </summary>
		public static string GetJsonForGetFirebaseAuthenticationTokenEndpoint(string zenrovioAuthToken, bool usingChinaEndpoint)
		{
			string json;
			if (usingChinaEndpoint)
			{
				var data = new
				{
					authToken = zenrovioAuthToken
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = zenrovioAuthToken
				};

				json = JsonConvert.SerializeObject(data);
			}
			return json;
		}

		/// <summary>
		/// Uses the snake_case key refresh_token, unlike the camelCase keys used elsewhere.
		/// </summary>
		public static string GetJsonForRefreshAuthenticationEndpoint(string firebaseRefreshToken)
		{
			var data = new
			{
				refresh_token = firebaseRefreshToken
			};
			return JsonConvert.SerializeObject(data);
		}

		public static string GetJsonForResetPasswordEndpoint(string email, string languageCode)
		{
			var data = new
			{
				email = email,
				languageCode = languageCode
			};

			return JsonConvert.SerializeObject(data);
		}

		public static string GetJsonForChangePasswordEndpoint(string emailAddress, string oldPassword, string newPassword)
		{
			var data = new
			{
				email = emailAddress,
				oldPassword = oldPassword,
				newPassword = newPassword
			};

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// In China no token goes in the body, only audiologistId and userId, and firebaseAuthToken
		/// is ignored on that path. Keys appear in the declaration order of the anonymous members.
		/// </summary>
		public static string GetJsonForGetRemoteProgrammingSessionTokenEndpoint(string firebaseAuthToken, string audiologistId, string mobileUserId, bool isUsingChinaEndpoints)
		{
			string json;
			if (isUsingChinaEndpoints)
			{
				var data = new
				{
					audiologistId = audiologistId,
					userId = mobileUserId
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = firebaseAuthToken,
					userId = mobileUserId,
					audiologistId = audiologistId
				};

				json = JsonConvert.SerializeObject(data);
			}

			return json;
		}

		public static string GetJsonForVerifyEmailEndpoint(string email)
		{			
			var data = new
			{
				email = email,
			};

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// Same split as the session-token body: China drops the token and sends only the
		/// audiologist id.
		/// </summary>
		public static string GetJsonForGetAudiologistEndpoint(string firebaseAuthToken, string audiologistId, bool isUsingChinaEndpoints)
		{
			string json;
			if (isUsingChinaEndpoints)
			{
				var data = new
				{
					audiologistId = audiologistId
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = firebaseAuthToken,
					audiologistId = audiologistId
				};

				json = JsonConvert.SerializeObject(data);
			}

			return json;
		}

		/// <summary>
		/// This method has no China variant; the token is always sent.
		/// </summary>
		public static string GetJsonForSetEmailVerifiedEndpoint(string firebaseAuthToken, string audiologistId)
		{
			var data = new
			{
				authtoken = firebaseAuthToken,
				audiologistId = audiologistId
			};

			return JsonConvert.SerializeObject(data);
		}

		public static string GetJsonForSetEmailNotificationLanguageEndpoint(string firebaseAuthToken, string audiologistId, string language)
		{
			var data = new
			{
				authtoken = firebaseAuthToken,
				audiologistId = audiologistId,
				languageCode = language,
			};

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// The two shapes carry different data, not just different keys. China sends name and
		/// targetAudience and keys the id as userId. The other branch ignores name and
		/// targetAudience and keys the id as audiologistId.
		/// </summary>
		public static string GetJsonForSetAccountLanguageEndpoint(string audiologistId, string language, string name, string targetAudience, bool isUsingChinaEndpoints)
		{
			string json;
			if (isUsingChinaEndpoints)
			{
				var data = new
				{
					language = language,
					name = name,
					userId = audiologistId,
					targetAudience = targetAudience
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					audiologistId = audiologistId,
					language = language
				};

				json = JsonConvert.SerializeObject(data);
			}

			return json;
		}

		public static string GetJsonForGetRemoteProgrammingInviteCodeEndpoint(string audiologistId, CloudInviteTokenGenerationMetadata inviteTokenMetadata, bool isUsingChinaEndpoints)
		{
			// Placed before either branch reads a metadata member; both branches read all of them.
			inviteTokenMetadata.ThrowIfNull(nameof(inviteTokenMetadata));

			string json;
			if (isUsingChinaEndpoints)
			{
				var officeSystemIdentifier = inviteTokenMetadata.OfficeSystemIdentifier;
				var launchModuleIdentifier = inviteTokenMetadata.LaunchModuleIdentifier;
				var patientIdentifier = inviteTokenMetadata.PatientIdentifier;
				var patientFirstName = inviteTokenMetadata.PatientFirstName;
				var patientLastName = inviteTokenMetadata.PatientLastName;
				// The birthdate becomes a year-month-day string through DateFormat and the
				// invariant culture.
				var patientBirthdate = inviteTokenMetadata.PatientBirthdate.ToString(DateFormat, CultureInfo.InvariantCulture);
				var countryCode = inviteTokenMetadata.CountryCode;
				var phoneNumber = inviteTokenMetadata.PhoneNumber;
				// Without a trial period, hasTrialPeriod is false and the ?. chains leave the
				// start date and length null, which serialize as JSON nulls. With a trial period,
				// LengthInDays is sent as text: 30 becomes "30", not the number 30.
				var hasTrialPeriod = inviteTokenMetadata.TrialPeriod != null;
				var trialPeriodStartDate = inviteTokenMetadata.TrialPeriod?.StartDate.ToString(DateFormat, CultureInfo.InvariantCulture);
				var trialPeriodLengthInDays = inviteTokenMetadata.TrialPeriod?.LengthInDays.ToString(CultureInfo.InvariantCulture);
				var noahEsPatientIdentifier = inviteTokenMetadata.NoahEsPatientIdentifier;

				var data = new
				{
					officeSystemID = officeSystemIdentifier,
					moduleID = launchModuleIdentifier,
					patientId = patientIdentifier,
					patientFirstName = patientFirstName,
					patientLastName = patientLastName,
					patientBirthDate = patientBirthdate,
					countryCode = countryCode,
					phoneNumber = phoneNumber,
					hasTrialPeriod = hasTrialPeriod,
					trialPeriodStartDate = trialPeriodStartDate,
					trialPeriodLength = trialPeriodLengthInDays,
					noahESPatientId = noahEsPatientIdentifier
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				// The audiologistId argument is used only on this path, where it is sent under the
				// key audiologistID with a capital ID. The remaining fields match the China
				// branch.
				var audiologistIdentifier = audiologistId;
				var officeSystemIdentifier = inviteTokenMetadata.OfficeSystemIdentifier;
				var launchModuleIdentifier = inviteTokenMetadata.LaunchModuleIdentifier;
				var patientIdentifier = inviteTokenMetadata.PatientIdentifier;
				var patientFirstName = inviteTokenMetadata.PatientFirstName;
				var patientLastName = inviteTokenMetadata.PatientLastName;
				var patientBirthdate = inviteTokenMetadata.PatientBirthdate.ToString(DateFormat, CultureInfo.InvariantCulture);
				var countryCode = inviteTokenMetadata.CountryCode;
				var phoneNumber = inviteTokenMetadata.PhoneNumber;
				var hasTrialPeriod = inviteTokenMetadata.TrialPeriod != null;
				var trialPeriodStartDate = inviteTokenMetadata.TrialPeriod?.StartDate.ToString(DateFormat, CultureInfo.InvariantCulture);
				var trialPeriodLengthInDays = inviteTokenMetadata.TrialPeriod?.LengthInDays.ToString(CultureInfo.InvariantCulture);
				var noahEsPatientIdentifier = inviteTokenMetadata.NoahEsPatientIdentifier;

				var data = new
				{
					audiologistID = audiologistIdentifier,
					officeSystemID = officeSystemIdentifier,
					moduleID = launchModuleIdentifier,
					patientId = patientIdentifier,
					patientFirstName = patientFirstName,
					patientLastName = patientLastName,
					patientBirthDate = patientBirthdate,
					countryCode = countryCode,
					phoneNumber = phoneNumber,
					hasTrialPeriod = hasTrialPeriod,
					trialPeriodStartDate = trialPeriodStartDate,
					trialPeriodLength = trialPeriodLengthInDays,
					noahESPatientId = noahEsPatientIdentifier
				};

				json = JsonConvert.SerializeObject(data);
			}
			return json;
		}

		/// <summary>
		/// China sends only phone_number; both branches keep the snake_case key.
		/// </summary>
		public static string GetJsonForTwilioCheckPhoneInfoEndpoint(string firebaseAuthToken, string phoneNumberWithCountryCode, bool isUsingChinaEndpoints)
		{
			string json;
			if (isUsingChinaEndpoints)
			{
				var data = new
				{
					phone_number = phoneNumberWithCountryCode,
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = firebaseAuthToken,
					phone_number = phoneNumberWithCountryCode,
				};

				json = JsonConvert.SerializeObject(data);
			}


			return json;
		}

		/// <summary>
		/// Each branch adds one fixed field the other lacks. China sends sms_integration with a
		/// constant value, while the other branch sends checkPlatform true alongside the token.
		/// </summary>
		public static string GetJsonForSendTwilioSmsEndpoint(string firebaseAuthToken, string languageCode, string phoneNumberWithCountryCode, string type, string manufacturer, string code, string downloadLink, bool isUsingChinaEndpoints)
		{
			string json;
			if (isUsingChinaEndpoints)
			{
				var data = new
				{
					languageCode = languageCode,
					phone_number = phoneNumberWithCountryCode,
					type = type,
					manufacturer = manufacturer,
					code = code,
					downloadLink = downloadLink,
					sms_integration = "zurich"
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = firebaseAuthToken,
					languageCode = languageCode,
					phone_number = phoneNumberWithCountryCode,
					type = type,
					manufacturer = manufacturer,
					code = code,
					downloadLink = downloadLink,
					checkPlatform = true
				};

				json = JsonConvert.SerializeObject(data);
			}

			return json;
		}

		/// <summary>
		/// Outside China the keys are all-lowercase (audiologistid, officesystemid); in China they
		/// are camelCase. The casing therefore differs by region, not only the presence of the
		/// token.
		/// </summary>
		public static string GetJsonForGetPatientByOfficeSystemIdEndpoint(string firebaseAuthToken, string audiologistId, string officeSystemId, bool isUsingChinaEndpoints)
		{
			string json;
			if (isUsingChinaEndpoints)
			{
				var data = new
				{
					audiologistId = audiologistId,
					officeSystemId = officeSystemId
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = firebaseAuthToken,
					audiologistid = audiologistId,
					officesystemid = officeSystemId
				};

				json = JsonConvert.SerializeObject(data);
			}
			return json;
		}

		public static string GetJsonForGetRemoteProgrammingCodeByOfficeSystemIdEndpoint(string firebaseAuthToken, string audiologistId, string officeSystemId, bool isUsingChinaEndpoints)
		{
			string json;
			// The China body carries only the office system id; the audiologist id and the token
			// are dropped.
			if (isUsingChinaEndpoints)
			{
				var data = new
				{					
					officeSystemId = officeSystemId
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = firebaseAuthToken,
					audiologistid = audiologistId,
					officesystemid = officeSystemId
				};

				json = JsonConvert.SerializeObject(data);
			}

			return json;
		}

		public static string GetJsonForGetCustomMemoriesForPatientEndpoint(string firebaseAuthToken, string patientId, string audiologistId, bool isUsingChinaEndpoints)
		{
			string json;
			// Outside China the audiologist id is not sent, only the token and the lowercase
			// patientid. China sends both ids in camelCase.
			if (isUsingChinaEndpoints)
			{
				var data = new
				{
					audiologistId = audiologistId,
					patientId = patientId
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = firebaseAuthToken,
					patientid = patientId
				};

				json = JsonConvert.SerializeObject(data);
			}
			return json;
		}

		public static string GetJsonForGetPatientDataEndpoint(string firebaseAuthToken, string patientId, bool isUsingChinaEndpoints)
		{
			string json;
			// Mirrors the custom-memories body: the token plus patientid outside China, and a bare
			// patientId in China.
			if (isUsingChinaEndpoints)
			{				
				var data = new
				{					
					patientId = patientId
				};

				json = JsonConvert.SerializeObject(data);
			}
			else
			{
				var data = new
				{
					authtoken = firebaseAuthToken,
					patientid = patientId
				};

				json = JsonConvert.SerializeObject(data);
			}

			return json;	
		}

		/// <summary>
		/// Produces the same one-key body as GetJsonForSignInWithTokenEndpoint.
		/// </summary>
		public static string GetJsonForIdToken(string firebaseAuthToken)
		{
			var data = new
			{
				authtoken = firebaseAuthToken
			};

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// This method has no region split, and the token is always included.
		/// </summary>
		public static string GetJsonForUpdateCustomMemoriesEndpoint(string firebaseAuthToken, string patientId, string audiologistId, IReadOnlyList<CustomPresetUpdateInfo> customMemoryUpdates)
		{
			var data = new
			{
				authtoken = firebaseAuthToken,
				patientid = patientId,
				customMemoryUpdates = customMemoryUpdates,
				audiologistId = audiologistId
			};

			// This is the only method that ignores nulls. Any null member, at the top level or
			// inside a CustomPresetUpdateInfo item, is left out instead of written as null; for
			// example, a null patientId drops the patientid key entirely.
			return JsonConvert.SerializeObject(data, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
		}

		public static string GetJsonForProFitSelfCheckEndpoint(string firebaseAuthToken, string userId, IReadOnlyList<SelfCheckResultItem> selfCheckResults)
		{
			// The source value is fixed. Each result item is serialized from its public members
			// under passedFailedSelfChecksLogs. An empty list gives [], and a null list gives
			// null.
			var data = new
			{
				authtoken = firebaseAuthToken,
				userId = userId,
				source = "fittingSW",
				passedFailedSelfChecksLogs = selfCheckResults
			};

			return JsonConvert.SerializeObject(data);			
		}

		#endregion
	}
}
