/*
 * Fetches, for an enrolled patient, the access keys that CreateRemoteSession takes, wrapped with
 * the call result.
 */
using ProFit.RemoteProgramming.Data.Interfaces;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudRemoteSessionService
    {
        Task<ICloudServiceResponse<IRemoteSessionAccessKeys>> GetRemoteSessionAccessKeysAsync(string enrolledPatientId);
    }
}
