/*
 * Joins a device's address, signal strength and bond identity to the advertisement's scan and
 * connect flags, data sections and address type.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    /// <summary>
    /// What one advertisement told about a BLE device.
    /// </summary>
    public interface IBleDiscoveryInformation : IHasDeviceAddress, IHasSignalStrength, SecurityManager.IHasBleDeviceIdentity
    {
        bool Scannable { get; }

        bool Connectable { get; }

        /// <summary>
        /// Data sections are grouped by advertising data type, each type holding a list of
        /// sections.
        /// </summary>
        IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> AdvertisingData { get; }

        BleDeviceAddressType BleAddressType { get; }
    }
}
