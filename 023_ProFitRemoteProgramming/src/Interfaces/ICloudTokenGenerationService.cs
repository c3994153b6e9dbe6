/*
 * Creates and sends remote programming invitations. It generates an invite token from a phone
 * number and trial period, looks up phone information, sends the token by SMS and fetches a token.
 */
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Serialization.Messages;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudTokenGenerationService
    {
        Task<string> GenerateRemoteProgrammingInviteTokenAsync(string countryCode, string phoneNumber, CloudPatientTrialPeriod trialPeriod);

        Task<PhoneInfo> GetPhoneInfoAsync(string phoneNumberWithCountryCode);

        /// <summary>
        /// Takes the country code and phone number joined in one string, whereas token generation
        /// takes them apart.
        /// </summary>
        Task<CloudServiceCallResult> SendRemoteProgrammingTokenSmsAsync(string languageCode, string phoneNumberWithCountryCode, string manufacturer, string code, string downloadLink);

        Task<CloudPatientRemoteProgrammingTokenInfo> GetRemoteProgrammingTokenAsync();
    }
}
