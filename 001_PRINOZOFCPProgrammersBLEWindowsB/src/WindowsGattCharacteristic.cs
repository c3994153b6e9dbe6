/*
 * Wraps one Windows GATT characteristic of a connected device behind the
 * IWindowsGattCharacteristic interface. Its WinRT async calls become awaited tasks, each bounded
 * by a shared timeout from WindowsBluetoothAidConnection. Reads and writes turn each
 * GattCommunicationStatus into a return or one of two exceptions: BleAttributeSecurityException
 * when the device answers with an authentication or encryption ATT error, and
 * BLEDeviceCommunicationException for other failures. Subscription changes go through the
 * characteristic's CCCD, using a locked read-modify-write against a cached copy of the descriptor
 * value so notification and indication bits can be changed independently. Each platform call is
 * bracketed by debug log lines tagged with the device address.
 */
namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

using PRINOZO.Common.Extensions.System;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using Uuid = Connection.Gatt.Uuid;
using CharacteristicProperties = Connection.Gatt.CharacteristicProperties;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using static PRINOZO.Common.Logging.ExtendCategorizedLogger;
using Vanara.Extensions;
using System.Runtime.InteropServices.WindowsRuntime;

/// <summary>
/// Marks the class as usable only on Windows 10 build 16299 or newer, so the platform compatibility
/// analyzer flags calls from code that does not check for that version.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows10.0.16299.0")]
public class WindowsGattCharacteristic : IWindowsGattCharacteristic
{
    private readonly ICategorizedLogger _log;
    private readonly GattCharacteristic _characteristic;
    private readonly DeviceAddressAndType _deviceAddressAndType;
    /// <summary>
    /// Serializes ModifySubscriptionAsync so two callers cannot both start from the same cached
    /// CCCD, each change one bit, and overwrite each other's change.
    /// </summary>
    private readonly AsyncLock _modifyCccdLock = new();
    /// <summary>
    /// Last CCCD value this instance has read from or written to the device; null until the first
    /// ModifySubscriptionAsync reads it, then updated only after a successful write.
    /// </summary>
    private GattClientCharacteristicConfigurationDescriptorValue? _cccdValue;

    public IWindowsGattService Service { get; }
    public Uuid CharacteristicUuid { get; }
    public CharacteristicProperties CharacteristicProperties { get; }

    public WindowsGattCharacteristic(IWindowsGattService service, GattCharacteristic characteristic, ICategorizedLogger log,
        DeviceAddressAndType deviceAddressAndType)
    {
        Service = service.ThrowIfNull(nameof(service));
        _characteristic = characteristic.ThrowIfNull(nameof(characteristic));
        _deviceAddressAndType = deviceAddressAndType;
        CharacteristicUuid = _characteristic.Uuid.ToUuid();
        // The cast keeps the Windows flag bits as they are; the HasFlag checks in
        // ModifySubscriptionAsync test these bits against the local Indicate and Notify members.
        CharacteristicProperties = (CharacteristicProperties)_characteristic.CharacteristicProperties;
        _log = log.ThrowIfNull(nameof(log));
    }

    /// <summary>
    /// Chooses between two Windows write calls: without response only a status comes back, while
    /// with response the result can also carry the ATT error code the device returned. Either way
    /// the call is bounded by the shared timeout, and the return is logged in finally even when the
    /// write throws or times out.
    /// </summary>
    public async Task WriteAsync(byte[] data, bool writeWithoutResponse)
    {
        if (writeWithoutResponse)
        {
            try
            {
                _log.Debug($"{_deviceAddressAndType}: Calling {nameof(_characteristic.WriteValueAsync)} for UUID {_characteristic.Uuid.ToUuid()} without response");
                var attemptStatus = await _characteristic.WriteValueAsync(data.AsBuffer(), GattWriteOption.WriteWithoutResponse)
                    .AsTask().WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout).ConfigureAwait(false);
                // Without a response there is no ATT error code to inspect. Any non-success status
                // from this write is turned into an exception here.
                if (attemptStatus != GattCommunicationStatus.Success)
                {
                    throw new BLEDeviceCommunicationException($"Failed to write without response to characteristic {CharacteristicUuid}; status: {attemptStatus}");
                }
            }
            finally
            {
                _log.Debug($"{_deviceAddressAndType}: Control returned from {nameof(_characteristic.WriteValueAsync)} for UUID {_characteristic.Uuid.ToUuid()} without response");
            }
        }
        else
        {
            try
            {
                _log.Debug($"{_deviceAddressAndType}: Calling {nameof(_characteristic.WriteValueWithResultAsync)} for UUID {_characteristic.Uuid.ToUuid()} with response");
                var response = await _characteristic.WriteValueWithResultAsync(data.AsBuffer(), GattWriteOption.WriteWithResponse).AsTask()
                    .WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout).ConfigureAwait(false);
                if (response.Status == GattCommunicationStatus.ProtocolError)
                {
                    // ProtocolError is a nullable byte; casting it to the nullable enum keeps null
                    // when Windows reports no code, so the message below may show an empty value.
                    var protocolStatus = (BluetoothAttributeProtocolErrorCode?)response.ProtocolError;
                    // Authentication and encryption errors get their own exception type so callers
                    // can tell a need for pairing or bonding apart from a plain failure; Value is
                    // safe here because the pattern only matches a non-null code.
                    if (protocolStatus is BluetoothAttributeProtocolErrorCode.InsufficientAuthentication or BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
                    {
                        // likely to happen
                        _log.Info($"Characteristic {CharacteristicUuid} requires encryption to access it");
                        throw new BleAttributeSecurityException(protocolStatus.Value, CharacteristicUuid, $"Security required to write to {CharacteristicUuid}");
                    }
                    // unexpected
                    throw new BLEDeviceCommunicationException($"Protocol error: Exception when writing to characteristic {CharacteristicUuid}: {protocolStatus}");
                }
                // Covers the remaining non-success statuses, such as Unreachable or AccessDenied,
                // which carry no ATT code.
                if (response.Status != GattCommunicationStatus.Success)
                {
                    // likely to happen
                    throw new BLEDeviceCommunicationException($"Exception when writing to characteristic {CharacteristicUuid}: {response.Status}");
                }
            }
            finally
            {
                _log.Debug($"{_deviceAddressAndType}: Control returned from {nameof(_characteristic.WriteValueWithResultAsync)} for UUID {_characteristic.Uuid.ToUuid()} with response");
            }
        }
    }

    public async Task<byte[]> ReadAsync()
    {
        try
        {
            _log.Debug($"{_deviceAddressAndType}: Calling {nameof(_characteristic.ReadValueAsync)} for UUID {_characteristic.Uuid.ToUuid()}");
            // Uncached makes Windows fetch the value from the device instead of returning its last
            // cached copy, so repeated reads see current data.
            var result = await _characteristic.ReadValueAsync(BluetoothCacheMode.Uncached).AsTask().WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout)
                .ConfigureAwait(false);
            if (result.Status == GattCommunicationStatus.ProtocolError)
            {
                var protocolStatus = (BluetoothAttributeProtocolErrorCode?)result.ProtocolError;
                if (protocolStatus is BluetoothAttributeProtocolErrorCode.InsufficientAuthentication or BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
                {
                    // likely to happen
                    _log.Info($"Characteristic {CharacteristicUuid} requires encryption to access it");
                    throw new BleAttributeSecurityException(protocolStatus.Value, CharacteristicUuid, $"Security required to read from {CharacteristicUuid}");
                }
                // unexpected
                throw new BLEDeviceCommunicationException($"Protocol error: Exception when reading from characteristic {CharacteristicUuid}: {protocolStatus}");
            }
            if (result.Status != GattCommunicationStatus.Success)
            {
                // likely to happen
                throw new BLEDeviceCommunicationException($"Exception when reading from characteristic {CharacteristicUuid}: {result.Status}");
            }
            // An empty buffer yields a new empty array without calling ToArray; otherwise the
            // buffer contents are copied into a fresh byte array, so the caller never holds the
            // WinRT buffer.
            return result.Value.Length > 0 ? [..result.Value.ToArray()] : [];
        }
        finally
        {
            _log.Debug($"{_deviceAddressAndType}: Control returned from {nameof(_characteristic.ReadValueAsync)} for UUID {_characteristic.Uuid.ToUuid()}");
        }
    }

    /// <summary>
    /// Handlers are attached straight to the Windows characteristic, so they receive the raw
    /// GattCharacteristic as sender and the WinRT event args. Adding a handler here writes nothing
    /// to the CCCD; enabling delivery takes ModifySubscriptionAsync.
    /// </summary>
    public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged
    {
        add => _characteristic.ValueChanged += value;
        remove => _characteristic.ValueChanged -= value;
    }

    /// <summary>
    /// For each argument, null leaves that bit unchanged, true sets it and false clears it; at
    /// least one must be given. The property checks run before the lock is taken, so an unsupported
    /// request fails without touching the device.
    /// </summary>
    public async Task ModifySubscriptionAsync(bool? enableNotifications, bool? enableIndications)
    {
        if (!enableIndications.HasValue && !enableNotifications.HasValue)
        {
            _log.Error($"{nameof(ModifySubscriptionAsync)} was called on UUID {CharacteristicUuid} with {nameof(enableIndications)} and {nameof(enableNotifications)} both null.");
            throw new ArgumentException($"{nameof(ModifySubscriptionAsync)} was called on UUID {CharacteristicUuid} with {nameof(enableIndications)} and {nameof(enableNotifications)} both null.");
        }

        if (enableIndications.HasValue && !CharacteristicProperties.HasFlag(CharacteristicProperties.Indicate))
        {
            throw new InvalidOperationException($"Cannot subscribe to indications on characteristic {CharacteristicUuid}; it does not support these operations.");
        }

        if (enableNotifications.HasValue && !CharacteristicProperties.HasFlag(CharacteristicProperties.Notify))
        {
            throw new InvalidOperationException($"Cannot subscribe to notifications on characteristic {CharacteristicUuid}; it does not support these operations.");
        }

        // The lock covers the CCCD read, the bit changes and the write, so the cache and the
        // device stay in step across concurrent calls.
        using (await _modifyCccdLock.LockAsync().ConfigureAwait(false))
        {
            // The CCCD is read from the device only while nothing is cached; later calls start
            // from the cached value.
            if (_cccdValue == null)
            {
                try
                {
                    _log.Debug($"{_deviceAddressAndType}: Calling {nameof(_characteristic.ReadClientCharacteristicConfigurationDescriptorAsync)} for UUID {_characteristic.Uuid.ToUuid()}");
                    var result = await _characteristic.ReadClientCharacteristicConfigurationDescriptorAsync()
                        .AsTask().WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout).ConfigureAwait(false);
                    if (result.Status != GattCommunicationStatus.Success)
                    {
                        _log.Error($"Received a nonzero status {result.Status} attempting to read the CCCD of {CharacteristicUuid}, protocol error (if any): {result.ProtocolError}");
                        if (result.Status == GattCommunicationStatus.ProtocolError)
                        {
                            var protocolStatus = (BluetoothAttributeProtocolErrorCode?)result.ProtocolError;
                            if (protocolStatus is BluetoothAttributeProtocolErrorCode.InsufficientAuthentication or BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
                            {
                                // likely to happen
                                _log.Info($"Characteristic {CharacteristicUuid} requires encryption to access it");
                                throw new BleAttributeSecurityException(protocolStatus.Value, CharacteristicUuid, $"Security required to write to {CharacteristicUuid}");
                            }

                            // When the device refuses to let its CCCD be read, the code treats
                            // nothing as enabled and continues from None instead of failing.
                            if (protocolStatus == BluetoothAttributeProtocolErrorCode.ReadNotPermitted)
                            {
                                _cccdValue = GattClientCharacteristicConfigurationDescriptorValue.None;
                                _log.Info($"Protocol error: {BluetoothAttributeProtocolErrorCode.ReadNotPermitted} returned when trying to read the CCCD of characteristic {CharacteristicUuid}: {protocolStatus}");
                            }
                        }
                        else
                        {
                            // Statuses such as Unreachable or AccessDenied carry no ATT code and
                            // end the call here, leaving the cache null so the next call reads
                            // again.
                            throw new BLEDeviceCommunicationException($"Received a non-protocol error status {result.Status} attempting to read the CCCD of {CharacteristicUuid}; the device is disconnected or access to it was denied by Windows.");
                        }
                    }
                    // If the ReadNotPermitted branch already stored None, this leaves it in place;
                    // after a successful read it caches the descriptor value reported by the
                    // device.
                    _cccdValue ??= result.ClientCharacteristicConfigurationDescriptor;
                }
                finally
                {
                    _log.Debug($"{_deviceAddressAndType}: Control returned from {nameof(_characteristic.ReadClientCharacteristicConfigurationDescriptorAsync)} for UUID {_characteristic.Uuid.ToUuid()}");
                }
            }

            // Example: a cached Notify with enableNotifications false and enableIndications true
            // first clears Notify to None, then sets Indicate, so Indicate is written. Passing
            // only enableIndications true on a cached Notify gives Notify | Indicate, keeping
            // both.
            var attemptedCccdValue = _cccdValue.GetValueOrDefault();
            
            GattClientCharacteristicConfigurationDescriptorValue newValue;
            // Each flag that is given is applied in turn. Notifications are applied to the base
            // value first, then indications are applied on top of that result.
            if (enableNotifications.HasValue)
            {
                attemptedCccdValue = enableNotifications.Value ?
                    attemptedCccdValue | GattClientCharacteristicConfigurationDescriptorValue.Notify :
                    attemptedCccdValue & ~GattClientCharacteristicConfigurationDescriptorValue.Notify;
            }
            if (enableIndications.HasValue)
            {
                newValue = enableIndications.Value ?
                    attemptedCccdValue | GattClientCharacteristicConfigurationDescriptorValue.Indicate :
                    attemptedCccdValue & ~GattClientCharacteristicConfigurationDescriptorValue.Indicate;
            }
            else
            {
                newValue = attemptedCccdValue;
            }

            GattWriteResult status;
            try
            {
                _log.Debug($"{_deviceAddressAndType}: Calling {nameof(_characteristic.WriteClientCharacteristicConfigurationDescriptorWithResultAsync)} for UUID {_characteristic.Uuid}");
                // The whole new value is written, so any bit the arguments did not touch keeps its
                // cached state on the device.
                status = await _characteristic.WriteClientCharacteristicConfigurationDescriptorWithResultAsync(newValue).AsTask()
                    .WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout).ConfigureAwait(false);
            }
            finally
            {
                _log.Debug($"{_deviceAddressAndType}: Control returned from calling {nameof(_characteristic.WriteClientCharacteristicConfigurationDescriptorWithResultAsync)} for UUID {_characteristic.Uuid}");
            }
            // Uses the same status mapping as WriteAsync, with authentication and encryption
            // errors raised as BleAttributeSecurityException.
            if (status.Status == GattCommunicationStatus.ProtocolError)
            {
                var protocolStatus = (BluetoothAttributeProtocolErrorCode?)status.ProtocolError;
                if (protocolStatus is BluetoothAttributeProtocolErrorCode.InsufficientAuthentication or BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
                {
                    // likely to happen
                    _log.Info($"Characteristic {CharacteristicUuid} requires encryption to access it");
                    throw new BleAttributeSecurityException(protocolStatus.Value, CharacteristicUuid, $"Security required to write to {CharacteristicUuid}");
                }
                // unexpected
                throw new BLEDeviceCommunicationException($"Protocol error: Exception when writing to characteristic {CharacteristicUuid}: {protocolStatus}");
            }
            if (status.Status != GattCommunicationStatus.Success)
            {
                // likely to happen
                throw new BLEDeviceCommunicationException($"Exception when writing to characteristic {CharacteristicUuid}: {status.Status}");
            }
            // The cache changes only after a successful write; if the write throws, it keeps the
            // last value known to have been read or written, so the next call builds on that.
            _cccdValue = newValue;
        }
    }
}
