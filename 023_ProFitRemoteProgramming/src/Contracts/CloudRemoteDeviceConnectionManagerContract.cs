using System.Diagnostics.Contracts;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.RemoteProgramming.Contracts
{
    /// <summary>
    /// The code contract of <see cref="CloudRemoteDeviceConnectionManager"/>: it states no condition of its own.
    /// </summary>
    [ContractClassFor(typeof(CloudRemoteDeviceConnectionManager))]
    internal abstract class CloudRemoteDeviceConnectionManagerContract : ICloudRemoteDeviceConnectionManager
    {
        public abstract event EventHandler RemoteDeviceInitialized;

        public abstract IRemoteDevicesInformation RemoteDevicesInformation { get; }

        public abstract Task OpenAsync();

        public abstract void Close();
    }
}
