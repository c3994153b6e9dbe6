/*
 * Opens and closes the connection to the remote devices, signals when they are initialized, and
 * exposes their programmer and connections.
 */
namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudRemoteDeviceConnectionManager
    {
        event EventHandler RemoteDeviceInitialized;
        IRemoteDevicesInformation RemoteDevicesInformation { get; }
        Task OpenAsync();
        void Close();
    }
}
