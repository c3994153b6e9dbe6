/*
 * Adds remote firmware control restore, remote fitting exit and cached connection clearing to the
 * device model.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IRemoteDeviceModel : IDeviceModel
{
    Task<bool> RestoreRemoteFirmwareControlAndSyncWithFittingAsync();

    Task ExitRemoteFittingAsync();
    void ClearCachedRemoteConnectionObjects();
}
