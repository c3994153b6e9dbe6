/*
 * Drives a remote session for an enrolled patient from initiation through start to end, exposing
 * its status through the status provider it extends. Starting can be cancelled and, like ending,
 * reports success as a bool. Ending may ask for confirmation first.
 */
namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudRemoteSessionManager : ICloudRemoteSessionStatusProvider, IDisposable
    {
        ICloudRemoteSessionConnectionManager RemoteSessionConnectionManager { get; }

        Task InitiateRemoteSessionAsync(string enrolledPatientId);

        Task<bool> StartRemoteSessionAsync(CancellationToken cancellationToken);

        Task<bool> TryEndRemoteSessionAsync(bool isConfirmationRequired);

        void SetLoadingSessionRemoteSessionStatus();

        void SetActiveRemoteSessionStatus();

        void ShowRemoteSessionInitiationErrorMessage();
    }
}
