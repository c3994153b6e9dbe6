using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    /// <summary>
    /// The devices a discovery session has found so far, keyed by address.
    /// </summary>
    public interface IBleDiscoverySessionResults
    {
        IReadOnlyDictionary<BleDeviceAddress, IBleProgrammableDevice> DiscoveredDevices { get; }

        /// <summary>
        /// Records a device and reports it as the session's settings ask.
        /// </summary>
        void ProcessDiscoveryInformation(in BleDeviceAddress address, IBleDiscoveryInformation discoveryInformation);

        /// <summary>
        /// Records a device without reporting it.
        /// </summary>
        void AddOrUpdateDiscoveryInformationOnly(in BleDeviceAddress address, IBleDiscoveryInformation discoveryInformation);

        void RemoveDiscoveryInformation(in BleDeviceAddress bleAddress);
    }
}
