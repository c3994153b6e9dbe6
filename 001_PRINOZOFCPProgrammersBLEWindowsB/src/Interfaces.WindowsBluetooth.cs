using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth
{
    /// <summary>
    /// Caches received advertisements and raises them to subscribers; starting, restarting and
    /// pausing each hand back an IDisposable whose lifetime is owned by the caller.
    /// </summary>
    public interface IWindowsAdvertisementCacheAndListener : IDisposable
    {
        /// <summary>
        /// Starts or restarts the advertisement watcher with the specified scanning mode and
        /// signal strength filter.
        /// </summary>
        /// <param name="scanningMode">The BluetoothLEScanningMode to use for the watcher.</param>
        /// <param name="signalStrengthMinimumValue">
        /// The minimum RSSI value to accept from advertisements.
        /// </param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task<IDisposable> StartOrRestartWatchingAdvertisementsAsync(
            BluetoothLEScanningMode scanningMode,
            short?                  signalStrengthMinimumValue = null);

        /// <summary>
        /// Restarts the advertisement watcher asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task<IDisposable> RestartAdvertisementWatcherAsync();

        /// <summary>
        /// Pauses the advertisement watcher asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task<IDisposable> PauseAdvertisementWatcherAsync();

        /// <summary>
        /// Event triggered when an advertisement is received.
        /// </summary>
        event TypedEventHandler<IWindowsAdvertisementCacheAndListener,
                                BluetoothLEAdvertisementReceivedEventArgs> Received;
    }

    /// <summary>
    /// Enum representing the usability of a bonded Bluetooth device's API.
    /// </summary>
    internal enum BondedDeviceApiUsability
    {
        /// <summary>
        /// The bonded device's API can be used as is.
        /// </summary>
        Usable,
        /// <summary>
        /// The device is no longer bonded, so its API cannot be used until it is bonded again.
        /// </summary>
        DeviceIsNoLongerBonded,
        /// <summary>
        /// The bond is still present but the GATT service cache does not respond.
        /// </summary>
        ServiceCacheUnresponsive
    }

    /// <summary>
    /// Records pending asynchronous device disposals keyed by address and type, so a device that is
    /// still being disposed can be detected through IsKeyPresent.
    /// </summary>
    public interface IAsynchronousDeviceDisposalLedger : IDisposable
    {
        /// <summary>
        /// Attempts to track the disposal of a device asynchronously.
        /// </summary>
        /// <param name="uniqueId">The unique identifier for the Bluetooth device.</param>
        /// <param name="asynchronousDisposeTask">
        /// The task responsible for asynchronous disposal.
        /// </param>
        /// <returns><c>true</c> if the task was successfully tracked, otherwise <c>false</c>.</returns>
        bool TryTrackDisposeTask(DeviceAddressAndType uniqueId,
                                 Task                 asynchronousDisposeTask);

        /// <summary>
        /// Checks if a specific device key is present.
        /// </summary>
        /// <param name="uniqueId">The unique identifier for the Bluetooth device.</param>
        /// <returns>
        /// <c>true</c> if the key is present, otherwise <c>false</c>.
        /// </returns>
        bool IsKeyPresent(DeviceAddressAndType uniqueId);
    }

    /// <summary>
    /// A GATT service whose discovered characteristics are kept, so lookups through
    /// TryGetDiscoveredCharacteristic need no further GATT round trip.
    /// </summary>
    public interface IWindowsGattService : IDisposable
    {
        /// <summary>
        /// Gets the UUID of the service.
        /// </summary>
        Uuid ServiceUuid { get; }

        /// <summary>
        /// Requests access to the service and opens it in exclusive write mode only when required;
        /// call this before reading or writing any characteristic.
        /// </summary>
        Task RequestAccessAndOpenInExclusiveWriteModeIfRequiredAsync();

        /// <summary>
        /// Gets the characteristic by its UUID.
        /// </summary>
        /// <param name="uuid">The UUID of the characteristic.</param>
        /// <returns>The
        /// <see cref="T:PRINOZO.FCP.Programmers.BLE.WindowsBluetooth.IWindowsGattCharacteristic" />
        /// object.</returns>
        Task<IWindowsGattCharacteristic> GetCharacteristicByUuidAsync(Uuid uuid);

        /// <summary>
        /// Gets all characteristics asynchronously.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task<IReadOnlyCollection<IWindowsGattCharacteristic>> GetAllCharacteristicsAsync();

        /// <summary>
        /// Gets a value indicating whether all characteristics have been discovered.
        /// </summary>
        /// <value>
        /// <c>true</c> if all characteristics have been discovered; otherwise, <c>false</c>.
        /// </value>
        bool AllCharacteristicsDiscovered { get; }

        /// <summary>
        /// Tries to get a characteristic that has already been discovered.
        /// </summary>
        /// <param name="characteristicUuid">The UUID of the characteristic to get.</param>
        /// <param name="characteristic">The discovered characteristic, or null.</param>
        /// <returns><c>true</c> if the characteristic was found, otherwise <c>false</c>.</returns>
        bool TryGetDiscoveredCharacteristic(Uuid                characteristicUuid,
                                            out IWindowsGattCharacteristic? characteristic);
    }

    /// <summary>
    /// One characteristic belonging to its owning Service.
    /// </summary>
    public interface IWindowsGattCharacteristic
    {
        IWindowsGattService             Service                { get; }
        Uuid                            CharacteristicUuid     { get; }
        CharacteristicProperties        CharacteristicProperties{ get; }
        /// <summary>
        /// When writeWithoutResponse is true the write is sent without waiting for the device to
        /// acknowledge it.
        /// </summary>
        Task                            WriteAsync(byte[] data,
                                                   bool   writeWithoutResponse);
        Task<byte[]>                    ReadAsync();
        /// <summary>
        /// A null argument leaves that subscription kind unchanged; true enables it and false
        /// disables it.
        /// </summary>
        Task                            ModifySubscriptionAsync(bool? enableNotifications,
                                                                bool? enableIndications);
        /// <summary>
        /// Raised with the WinRT GattCharacteristic as sender, not this wrapper.
        /// </summary>
        event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs>
                                        ValueChanged;
    }

    /// <summary>
    /// Reports whether the local Bluetooth adapter is usable, and raises an asynchronous event
    /// carrying the new state whenever it changes.
    /// </summary>
    public interface IWindowsBluetoothAdapter
    {
        event AsyncEventHandler<bool>   AdapterConnectionStatusChangedAsync;
        bool                            AdapterUsable { get; }
    }

    /// <summary>
    /// Combines a configurable enable switch with an OS version check for BLE programming.
    /// </summary>
    public interface IWindowsBluetoothCompatibility
    {
        bool                          IsEnabled                            { get; init; }
        WindowsOperatingSystemVersion WindowsVersion                       { get; }
        bool                          IsWindowsRecentEnoughToSupportBleProgramming { get; }
    }
}
