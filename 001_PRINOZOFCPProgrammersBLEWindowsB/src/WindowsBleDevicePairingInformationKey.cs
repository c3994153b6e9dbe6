using Windows.Devices.Bluetooth;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// The raw advertised address and its type, the key under which a scan remembers a device's
/// pairing status.
/// </summary>
public readonly record struct WindowsBleDevicePairingInformationKey(ulong Address, BluetoothAddressType AddressType);
