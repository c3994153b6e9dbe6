using System;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Everything known about a BLE device's identity: addresses, keys and any opaque identifier.
    /// </summary>
    public interface IBleDeviceIdentity : IBleDeviceIdentityAddress, IEquatable<IBleDeviceIdentity>
    {
        IBleDeviceBondKeys? PeripheralBondKeys { get; }

        IOpaqueBleDeviceIdentifier? OpaqueBleDeviceIdentifier { get; }
    }
}
