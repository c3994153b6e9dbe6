/*
 * The contract for a programmer that reaches Bluetooth LE devices. It opens itself, scans and
 * reports devices, finds one device by identity resolving key or identity address, connects by raw
 * address or by identity, and looks up stored device identities. Settings arguments are optional,
 * with default discovery settings and connection parameters exposed as properties.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IBleProgrammerConnection : IProgrammerConnection, IHasSerialNumber, IComponentContainer, IGetProgrammerFirmwareVersionCommand
{
    /// <summary>
    /// A raw address needs isPublicDeviceAddress beside it; the overload below takes the address
    /// inside the identity instead.
    /// </summary>
    Task<IExtendedBleDeviceConnection> ConnectToBleDeviceAsync(
        DeviceAddress addressToConnect, bool isPublicDeviceAddress, IBleConnectionParameters? connectionSettings = null);

    Task<IExtendedBleDeviceConnection> ConnectToBleDeviceAsync(
        IBleDeviceIdentityAddress deviceIdentity, IBleConnectionParameters? connectionSettings = null);

    /// <summary>
    /// The key is passed as a byte collection; the overload below matches an identity address
    /// instead.
    /// </summary>
    Task<IBleProgrammableDevice> DiscoverBleDeviceAsync(IReadOnlyCollection<byte> identityResolvingKey, BleDeviceDiscoverySettings? deviceDiscoverySettings = null, CancellationToken cancellationToken = default);

    Task<IBleProgrammableDevice> DiscoverBleDeviceAsync(IBleDeviceIdentityAddress deviceIdentityInformation, BleDeviceDiscoverySettings? deviceDiscoverySettings = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The cancellation token comes first here, unlike the other discovery methods, where it is
    /// last and optional.
    /// </summary>
    Task StartDiscoveringDevicesAsync(CancellationToken cancellationToken, IProgress<IProgrammableDevice> deviceReporter, bool onlyReportNewDevices, BleDeviceDiscoverySettings? deviceDiscoverySettings = null);

    /// <summary>
    /// May be null, so callers must check before using the store.
    /// </summary>
    IBleDeviceIdentityStore? BleDeviceIdentityStore { get; }

    /// <summary>
    /// Try pattern: the out identity may be null even though the method returns a bool.
    /// </summary>
    bool TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity? programmerBleDeviceIdentity);

    /// <summary>
    /// isIdentityAddress states whether address is an identity address; the result may be null.
    /// </summary>
    Task<IBleDeviceIdentity?> GetDeviceIdentityByAddressAsync(DeviceAddress address, bool isIdentityAddress);

    BleDeviceDiscoverySettings DefaultBleDeviceDiscoverySettings { get; }

    IBleConnectionParameters DefaultBleConnectionParameters { get; }
    BleTransceiverInfo BleTransceiverInformation { get; }

    Task OpenAsync(CancellationToken cancellationToken = default);
}
