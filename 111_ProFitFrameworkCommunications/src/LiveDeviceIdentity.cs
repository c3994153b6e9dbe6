using System;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Framework.Communications.Interfaces;

using static System.FormattableString;

namespace ProFit.Framework.Communications;

/// <summary>
/// Contains data necessary to restart communcation with a specific device.
/// </summary>
public struct LiveDeviceIdentity : ILiveDeviceIdentity
{
    /// <summary>
    /// The lock object lives in the struct, so every copy shares the same lock; a
    /// default-constructed instance has a null lock and its ProgrammableDevice accessors throw.
    /// </summary>
    private readonly object _classFieldsLock;

    private IProgrammableDevice? _programmableDevice;

    /// <summary>
    /// Gets or sets the programmable device.
    /// </summary>
    /// <value>
    /// The programmable device.
    /// </value>
    public IProgrammableDevice? ProgrammableDevice
    {
        get
        {
            lock (_classFieldsLock)
            {
                return _programmableDevice;
            }
        }

        set
        {
            lock (_classFieldsLock)
            {
                _programmableDevice = value;
            }
        }
    }

    /// <summary>
    /// Gets the serial number of the device.
    /// </summary>
    /// <value>
    /// The serial number.
    /// </value>
    public string? SerialNumber { get; private set; }

    /// <summary>
    /// Gets the device connection address.
    /// </summary>
    /// <value>
    /// The device connection address.
    /// </value>
    public DeviceAddress DeviceConnectionAddress { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LiveDeviceIdentity" /> struct.
    /// </summary>
    /// <param name="programmableDevice">The programmable device.</param>
    /// <param name="wirelessIdentity">The wireless identity.</param>
    public LiveDeviceIdentity(IProgrammableDevice? programmableDevice, IWirelessIdentity wirelessIdentity)
    {
        _classFieldsLock = new object();
        _programmableDevice = programmableDevice;

        // The serial number is taken from the pairing ID, and is null when the wireless identity
        // is null.
        SerialNumber = wirelessIdentity?.AidPairingId;

        // Wireless devices, or no device at all, use the BLE MAC address; wired devices use the
        // programmer's device address.
        if (programmableDevice is null || programmableDevice.IsWireless)
        {
            // When the wireless identity is null this line throws, because only the serial number
            // read above is null-tolerant.
            DeviceConnectionAddress = wirelessIdentity.BleMacAddress;
        }
        else
        {
            DeviceConnectionAddress = programmableDevice.DeviceAddress;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LiveDeviceIdentity" /> struct.
    /// </summary>
    /// <param name="programmableDevice">The programmable device.</param>
    /// <param name="deviceConnectionAddress">The device connection address.</param>
    /// <param name="serialNumber">The serial number.</param>
    public LiveDeviceIdentity(
        IProgrammableDevice? programmableDevice,
        DeviceAddress deviceConnectionAddress,
        string? serialNumber)
    {
        _classFieldsLock = new object();
        _programmableDevice = programmableDevice;
        SerialNumber = serialNumber;
        DeviceConnectionAddress = deviceConnectionAddress;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return Invariant($"Serial Number: {SerialNumber}, Address: {DeviceConnectionAddress}");
    }

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        // Equality works with any ILiveDeviceIdentity, not only this struct, and the device must
        // be the same instance rather than an equal one.
        if (obj is not ILiveDeviceIdentity other)
        {
            return false;
        }

        return SerialNumber == other.SerialNumber
               && DeviceConnectionAddress == other.DeviceConnectionAddress
               && ReferenceEquals(ProgrammableDevice, other.ProgrammableDevice);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing
    /// algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // A null device adds 0, and a None address or an empty serial adds nothing, so identities
        // that differ only in those fields collide, which equality still tells apart.
        var hash = ProgrammableDevice?.GetHashCode() ?? 0;

        if (DeviceConnectionAddress != DeviceAddress.None)
        {
            // Multiplying by the prime 397 before XOR mixes the fields; for a hash of 1 and an
            // address hash of 5, the result is 397 ^ 5 = 392.
            hash = hash * 397 ^ DeviceConnectionAddress.GetHashCode();
        }

        if (!string.IsNullOrEmpty(SerialNumber))
        {
            // The string hash is randomized per process, so this value must not be saved or
            // compared across runs.
            hash = hash * 397 ^ SerialNumber!.GetHashCode();
        }

        return hash;
    }
}
