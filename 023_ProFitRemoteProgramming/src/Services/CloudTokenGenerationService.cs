/*
 * Talks to the cloud service for remote programming invites. It builds invite token metadata,
 * fetches tokens, checks phone numbers, sends the token by SMS and reads a patient's stored token.
 * Each public method refreshes authentication before its cloud call and returns early with an
 * empty or null result, or with the failed call result, when the refresh fails. Invite generation
 * enriches the metadata from the current cloud office system when a patient is selected. It stores
 * a generated GUID on the client as its remote programming identifier so that later invites reuse
 * it.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.DataTracking;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.Noah4;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Utils;
using System;
using System.Net;
using System.Threading.Tasks;

namespace ProFit.RemoteProgramming.Services
{
    public class CloudTokenGenerationService : BaseCloudService, ICloudTokenGenerationService
    {
        /// <summary>
        /// Retry caps: up to five token requests and up to five fresh GUID candidates.
        /// </summary>
        private const int MaximumRemoteProgrammingTokenGenerationAttempts = 5;
        private const int MaximumOfficeSystemGuidGenerationAttempts = 5;
        private readonly ICloudAuthenticationService _authenticationService;

        public CloudTokenGenerationService(ICloudServiceProviderWrapper cloudServiceProviderWrapper, ICloudAuthenticationService authenticationService)
            : base(cloudServiceProviderWrapper)
        {
            _authenticationService = authenticationService.ThrowIfNull(nameof(authenticationService));
        }

        /// <summary>
        ///     Generate an invite token for a patient to use for Remote Programming
        /// </summary>
        /// <returns>Invite token to give to patient. Empty if there was a problem generating it</returns>
        public async Task<string> GenerateRemoteProgrammingInviteTokenAsync(string countryCode, string phoneNumber, CloudPatientTrialPeriod trialPeriod)
        {
            // The token stays empty when authentication fails, when every token request comes back
            // empty, or when an exception is caught below before assignment.
            var token = string.Empty;

            try
            {
                var inviteTokenGenerationMetadata = new CloudInviteTokenGenerationMetadata
                {
                    CountryCode = countryCode, PhoneNumber = phoneNumber, TrialPeriod = trialPeriod
                };

                // Without a cloud office system or a selected patient, the token is requested with
                // only the country code, phone number and trial period.
                if (OfficeSystemManager.CurrentRoot is ICloudOfficeSystemRoot cloudOfficeSystem &&
                    cloudOfficeSystem.IsPatientSelected)
                {
                    GetUniqueGuidForOfficeSystem(cloudOfficeSystem);

                    // Fills the same metadata object and returns it.
                    inviteTokenGenerationMetadata = AddPatientMetadataFromCloudOfficeSystem(inviteTokenGenerationMetadata, cloudOfficeSystem, countryCode, phoneNumber, trialPeriod);

                    // This applies only to Noah4Root instances whose IsNoahES flag is set. It
                    // looks up the patient by legacy id and keeps NoahESPatientID when the
                    // response is OK. Any other status leaves the identifier unset, and generation
                    // continues.
                    if (cloudOfficeSystem is Noah4Root noah4Root &&
                        noah4Root.Noah4.IsNoahES)
                    {
                        var getNoahEsPatientDataResponse =
                            await CloudServiceProvider.GetNoahEsPatientWithLegacyPatientId(noah4Root.GetCurrentPatientLegacyPatientId()).ConfigureAwait(false);
                        if (getNoahEsPatientDataResponse.HttpStatusCode == HttpStatusCode.OK)
                        {
                            inviteTokenGenerationMetadata.NoahEsPatientIdentifier = getNoahEsPatientDataResponse.Data.NoahESPatientID;
                        }
                    }
                }

                // A failed refresh skips generation entirely and returns the empty token.
                if ((await _authenticationService.RefreshAuthenticationAsync().ConfigureAwait(false)).IsSuccessful())
                {
                    token = await GenerateRemoteProgrammingTokenAsync(inviteTokenGenerationMetadata).ConfigureAwait(false);
                    TrackData.TrackRemoteProgrammingTokenGenerated(inviteTokenGenerationMetadata != null);
                }
            }
            catch (Exception exc)
            {
                var hasRemotingException = exc.GetType().Name.Contains("RemotingException");
            }

            return token;
        }

        private static CloudInviteTokenGenerationMetadata AddPatientMetadataFromCloudOfficeSystem(CloudInviteTokenGenerationMetadata metadata,
                                                                                                  ICloudOfficeSystemRoot cloudOfficeSystem,
                                                                                                  string countryCode,
                                                                                                  string phoneNumber,
                                                                                                  CloudPatientTrialPeriod trialPeriod)
        {
            var cloudOfficeSystemClient = cloudOfficeSystem.CloudClient;
            // An identifier already stored on the client is reused, so repeated invites for one
            // patient carry the same PatientIdentifier. Otherwise a new GUID is generated and
            // stored on the client before being used.
            if (cloudOfficeSystemClient.HasRemoteProgrammingIdentifier())
            {
                metadata.PatientIdentifier = cloudOfficeSystemClient.GetRemoteProgrammingIdentifier();
            }
            else
            {
                var guidForOfficeSystem = GetUniqueGuidForOfficeSystem(cloudOfficeSystem);
                cloudOfficeSystemClient.SetRemoteProgrammingIdentifier(guidForOfficeSystem);
                metadata.PatientIdentifier = guidForOfficeSystem;
            }

            metadata.OfficeSystemIdentifier = cloudOfficeSystem.CloudOfficeSystemName;
            metadata.LaunchModuleIdentifier = cloudOfficeSystem.LaunchModuleIdentifier;
            metadata.PatientBirthdate = cloudOfficeSystem.CurrentClient.BirthDate;
            // When the UI configuration hides client names, the client's IdString is sent as the
            // first name and the last name is blank.
            if (ProFit.Resources.GlobalResources.UIConfigurationManager.SupportsUIConfigurationFeature(ProFit.Resources.GlobalResources.UIConfigurationFeature.HideClientFirstAndLastName))
            {
                metadata.PatientFirstName = cloudOfficeSystem.CurrentClient.IdString;
                metadata.PatientLastName = string.Empty;
            }
            else
            {
                metadata.PatientFirstName = cloudOfficeSystem.CurrentClient.FirstName;
                metadata.PatientLastName = cloudOfficeSystem.CurrentClient.LastName;
            }

            return metadata;
        }

        /// <summary>
        /// Draws up to five new GUIDs and returns the first one the office system reports as
        /// unused. If the check throws, the error is logged and the current candidate is returned
        /// unchecked. If all five are in use, the result is an empty string.
        /// </summary>
        private static string GetUniqueGuidForOfficeSystem(ICloudOfficeSystemRoot officeSystemRoot)
        {
            for (var i = 0; i < MaximumOfficeSystemGuidGenerationAttempts; i++)
            {
                var uniqueGuid = Guid.NewGuid().ToString();
                try
                {
                    if (!officeSystemRoot.IsIdentifierInUse(uniqueGuid))
                    {
                        return uniqueGuid;
                    }
                }
                catch (Exception e)
                {
                    Framework.Components.BasicLogManager.GetLogger(officeSystemRoot.GetType()).Error("Error while checking to see if the patient GUID is in use!", e);

                    return uniqueGuid;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Calls the cloud service up to five times and returns the first non-empty Data. Only that
        /// string decides success, and five empty answers give an empty string.
        /// </summary>
        private async Task<string> GenerateRemoteProgrammingTokenAsync(CloudInviteTokenGenerationMetadata metadata)
        {
            for (var i = 0; i < MaximumRemoteProgrammingTokenGenerationAttempts; i++)
            {
                var token = (await CloudServiceProvider.GetAudiologistTokenAsync(metadata).ConfigureAwait(false)).Data;
                if (!string.IsNullOrEmpty(token))
                {
                    return token;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null when authentication cannot be refreshed; otherwise it returns the response
        /// Data as received, whatever the status.
        /// </summary>
        public async Task<PhoneInfo> GetPhoneInfoAsync(string phoneNumberWithCountryCode)
        {
            if (!(await _authenticationService.RefreshAuthenticationAsync().ConfigureAwait(false)).IsSuccessful())
            {
                return null;
            }

            return (await CloudServiceProvider.TwilioCheckPhoneInfoAsync(phoneNumberWithCountryCode).ConfigureAwait(false)).Data;
        }

        public async Task<CloudServiceCallResult> SendRemoteProgrammingTokenSmsAsync(string languageCode,
                                                                                     string phoneNumberWithCountryCode,
                                                                                     string manufacturer,
                                                                                     string code,
                                                                                     string downloadLink)
        {
            // The refresh result is converted first so that a failure can be returned to the
            // caller unchanged, without attempting the SMS.
            var refreshAuthResult = (await _authenticationService.RefreshAuthenticationAsync().ConfigureAwait(false)).ToCloudServiceCallResult();
            if (!refreshAuthResult.IsSuccessful())
            {
                return refreshAuthResult;
            }

            // A fixed sender value passed to the SMS call.
            var fromPhoneNumber = "remoteCare";
            var sendSmsResponse = await CloudServiceProvider.SendTwilioSmsAsync(languageCode,
                                                                                phoneNumberWithCountryCode,
                                                                                fromPhoneNumber,
                                                                                manufacturer,
                                                                                code,
                                                                                downloadLink).ConfigureAwait(false);

            // Only the HTTP status of the SMS call is turned into the result.
            return sendSmsResponse.HttpStatusCode.ToCloudServiceCallResult();
        }

        public async Task<CloudPatientRemoteProgrammingTokenInfo> GetRemoteProgrammingTokenAsync()
        {
            // A null identifier returns null before any authentication or network call.
            var patientRemoteProgrammingIdentifier = GetPatientRemoteProgrammingIdentifier();
            if (patientRemoteProgrammingIdentifier == null)
            {
                return null;
            }

            if (!(await _authenticationService.RefreshAuthenticationAsync().ConfigureAwait(false)).IsSuccessful())
            {
                return null;
            }

            var remoteProgrammingTokenResponse = await CloudServiceProvider.GetRemoteProgrammingTokenAsync(patientRemoteProgrammingIdentifier).ConfigureAwait(false);

            // Any status other than OK gives null, so callers cannot tell a missing token from a
            // failed request.
            return remoteProgrammingTokenResponse.HttpStatusCode == HttpStatusCode.OK ? remoteProgrammingTokenResponse.Data : null;
        }
    }
}
