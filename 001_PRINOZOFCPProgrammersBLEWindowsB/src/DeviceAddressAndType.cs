using PRINOZO.Common.ComponentFramework.Data;
using Windows.Devices.Bluetooth;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// This is useful for data that need to be unique on this platform because they reference both the address
/// and the type.
/// </summary>
public readonly record struct DeviceAddressAndType(DeviceAddress Address, BluetoothAddressType AddressType)
{
    /// <summary>
    /// Invariant formatting keeps the text the same under any culture, e.g. as a log or dictionary
    /// key.
    /// </summary>
    public override string ToString() => FormattableString.Invariant($"{Address} ({AddressType})");
}
