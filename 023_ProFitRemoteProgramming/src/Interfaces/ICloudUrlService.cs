/*
 * Builds cloud web addresses for sign-up, the patient list and profile, password pages and portal
 * pages, and also returns an available port as an unsigned number.
 */
namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudUrlService
    {
        string GetSignUpUrl();

        string GetPatientListUrl();

        string GetPatientProfileUrl(string enrolledPatientId, string enrolledPatientAudiologistId);

        string GetExpiredPasswordUrl(string email);

        string GetResetPasswordUrl();

        string GetNoahEsPortalUrl();

        string GetNoahEsPortalManageAppConnectionsUrl();
        uint GetAvailablePort();
    }
}
