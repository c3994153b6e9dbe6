/*
 * Manages a Windows Bluetooth LE adapter as a programmer. Opening creates the adapter, scanning
 * turns received advertisements into programmable-device results, and connecting creates
 * per-address aid connections held in the base class's Connections dictionary. A scan runs an
 * advertisement listener and a system device watcher together, queues advertisements and handles
 * them one at a time, and caches each address's pairing status and IRK match for the rest of that
 * scan. Connecting, bond clearing and disposal take one connection lock, while scans take a
 * separate lock. An adapter status change clears IsOpen and raises ProgrammerDisconnected, after
 * which connects throw; disposal cancels running scans, closes every connection and then releases
 * the listener, disposal ledger and adapter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Nito.AsyncEx;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using YAXLib.Attributes;
using YAXLib.Enums;
using BluetoothAddressType = Windows.Devices.Bluetooth.BluetoothAddressType;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// A class that connects to and manages the Bluetooth Bonded Device for a Zenrovio Data Transceiver.
/// </summary>
[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
[SupportedOSPlatform("windows10.0.16299.0")]
public class WindowsBluetoothProgrammerConnection : BleProgrammerConnection, IInternalBleProgrammerConnection, IApplicationAddedDeviceIdentity
{
    /// <summary>
    /// Signal strength in dBm, compared against each advertisement's raw strength; also the
    /// listener's threshold whenever a scan's settings leave it null.
    /// </summary>
    public const int DefaultSignalStrengthThreshold = -80;

    /// <summary>
    /// Created in the constructor and disposed with this programmer; the same listener is handed to
    /// every aid connection, feeds received advertisements to scans, and is paused while a bond is
    /// removed.
    /// </summary>
    private readonly IWindowsAdvertisementCacheAndListener _listener;
    
    /// <summary>
    /// Passed unchanged to every aid connection this programmer creates.
    /// </summary>
    private readonly WindowsOperatingSystemVersion _windowsOperationSystemVersion;

    /// <summary>
    /// Only set when connected.
    /// </summary>
    private WindowsBluetoothAdapter _windowsBluetoothAdapter;
    /// <summary>
    /// Serializes connecting, bond clearing, the open-state check of the firmware query and
    /// disposal, so disposal waits for an in-flight connect to finish before closing connections.
    /// </summary>
    private readonly AsyncLock _connectionLock = new();
    /// <summary>
    /// Lets only one scan run at a time; a second caller waits here, and its cancellation token
    /// also cancels that wait.
    /// </summary>
    private readonly AsyncLock _scanLock = new();
    /// <summary>
    /// Cancelled first thing in disposal; each scan links to its token, so a running scan ends
    /// early and throws ObjectDisposedException.
    /// </summary>
    private readonly CancellationTokenSource _disposedTokenSource = new();
    /// <summary>
    /// Records address and address-type keys whose device objects are still being disposed; shared
    /// with every aid connection and consulted before a new device object is used for the same
    /// address.
    /// </summary>
    private readonly AsynchronousDeviceDisposalLedger _asynchronousDisposalLedger = new();

    //The Windows Bluetooth implementation for the Zenrovio Data Transceiver
    public WindowsBluetoothProgrammerConnection(BleTransceiverInfo info, WindowsOperatingSystemVersion windowsOperationSystemVersion, ICategorizedLogger logger)
        : base(info, logger)
    {
        // A null version throws here, before the listener is created.
        _windowsOperationSystemVersion = windowsOperationSystemVersion.ThrowIfNull(nameof(windowsOperationSystemVersion));

        // The listener is built here rather than passed in, so disposing this programmer disposes
        // it.
        _listener = new WindowsAdvertisementCacheAndListener();
    }

    /// <summary>
    /// These are the default connection parameters used when ConnectToBleDevice is called and no parameters are provided.
    /// </summary>
    private static IBleConnectionParameters GetDefaultConnectionParameters()
    { 
        // A new parameter object is built on each call, so a caller that changes the one it
        // receives does not alter the defaults seen by later connects.
        return new BleConnectionParameters(30, 10000,3);
    }

    /// <summary>
    /// These are the default scan settings used when ScanForDevices is called and no scan settings are provided.
    /// </summary>
    private static BleDeviceDiscoverySettings GetDefaultWindowsBluetoothDiscoverySettings => new(TimeSpan.FromSeconds(2), true, false, DefaultSignalStrengthThreshold, (ushort)186, true, identifierFilterMode: BleIdentifierFilterOption.NoIdentifierFiltering);

    /// <summary>
    /// Read when a connect call passes no parameters.
    /// </summary>
    public override IBleConnectionParameters DefaultBleConnectionParameters => GetDefaultConnectionParameters();

    /// <summary>
    /// Returns a freshly built settings object on each read; ScanForDevicesAsync falls back to it
    /// when given null.
    /// </summary>
    public override BleDeviceDiscoverySettings DefaultBleDeviceDiscoverySettings => GetDefaultWindowsBluetoothDiscoverySettings;

    public override ProgrammerType ProgrammerType => ProgrammerType.WindowsBluetooth;

    /// <summary>
    /// Serialized by YAXLib; the value is read straight from the transceiver info passed to the
    /// constructor.
    /// </summary>
    [YAXSerializableField]
    public override string SerialNumber => _info.SerialNumber;

    /// <summary>
    /// Creates a device object for the address, wraps it in an aid connection, registers that in
    /// Connections and connects it; on a failure the entry is removed and the device object
    /// disposed before the exception is rethrown. Throws InvalidOperationException when closed or
    /// when the address already has a connection, and BLEDeviceNotConnectedException while an
    /// earlier device object for the same address and type is still being disposed.
    /// </summary>
    protected override async Task<IExtendedBleDeviceConnection> ConnectToBleDeviceByAddressImplementationAsync(DeviceAddress addressToConnect, bool isPublicDeviceAddress, IBleConnectionParameters connectionSettings = null)
    {
        // The lock stays held until the method returns, including across ConnectAsync, so connects
        // to different addresses run one after another.
        using var _ = await _connectionLock.LockAsync().ConfigureAwait(false);

        // IsOpen is cleared by the adapter status handler and by disposal, so a programmer that
        // lost its adapter refuses new connections.
        if (!IsOpen)
        {
            throw new InvalidOperationException($"Windows Bluetooth programmer {SerialNumber} received a disconnected event from the adapter or service and must be disposed.");
        }

        var addressType = isPublicDeviceAddress ? BluetoothAddressType.Public : BluetoothAddressType.Random;

        // The ledger key pairs the address with its type, so a public and a random address with
        // the same value are tracked separately.
        if (_asynchronousDisposalLedger.IsKeyPresent(new (addressToConnect, addressType)))
        {
            Logger.Error($"Cannot use a new {nameof(BluetoothLEDevice)} for {addressToConnect} while a previous instance is being disposed.");
            throw new BLEDeviceNotConnectedException($"Cannot connect to {addressToConnect} because a previous {nameof(BluetoothLEDevice)} instance is still being disposed.");
        }

        // Connections is keyed by address only, so a second connect to the same address fails here
        // even with a different address type.
        if (Connections.ContainsKey(addressToConnect))
        {
            Logger.Error($"The connection to {addressToConnect} already had an entry in the connection dictionary for {ProgrammerType} {SerialNumber}");
            throw new InvalidOperationException($"The connection to {addressToConnect} already had an entry in the connection dictionary for {ProgrammerType} {SerialNumber}");
        }

        // The address is passed in its 64-bit form; a null result is handled below as a lost
        // identity rather than an exception.
        var bleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(addressToConnect.ToUInt64(), isPublicDeviceAddress ? BluetoothAddressType.Public : BluetoothAddressType.Random).AsTask().ConfigureAwait(false);

        if (bleDevice == null)
        {
            Logger.Error($"Windows Bluetooth has a bug which requires power cycling the aid {addressToConnect}, public: {isPublicDeviceAddress}, and cannot connect to it until then.");
            throw new BleDeviceIdentityLostException($"Windows Bluetooth has a bug which requires power cycling the aid {addressToConnect}, public: {isPublicDeviceAddress}, and cannot connect to it until then.");
        }

        // Checked again because another disposal may have been recorded during the await above;
        // the new device object is released before throwing.
        if (_asynchronousDisposalLedger.IsKeyPresent(new (addressToConnect, addressType)))
        {
            Logger.Error($"Cannot use a new {nameof(BluetoothLEDevice)} for {addressToConnect} while a previous instance is being disposed.");
            bleDevice.Dispose();
            throw new BLEDeviceNotConnectedException($"Cannot connect to {addressToConnect} because a previous {nameof(BluetoothLEDevice)} instance is still being disposed.");
        }

        IBleDeviceIdentity bleDeviceIdentity = null;
        // The identity store is queried with a random-address flag, the inverse of
        // isPublicDeviceAddress; a missing identity leaves it null and the connection is built
        // without one.
        var hadIdentity = IdentityStoreDictionary.TryGetValue(addressToConnect, !isPublicDeviceAddress, out bleDeviceIdentity);

        try
        {
            // The connection receives the current adapter, listener and ledger; when Logger is
            // null a common logger bound to the WindowsBLE category is used instead.
            var connection
                = new WindowsBluetoothAidConnection(
                    this,
                    bleDevice,
                    connectionSettings ?? DefaultBleConnectionParameters,
                    Logger ?? PRINOZO.Common.Logging.Logger.Common().BindCategory("WindowsBLE"),
                    _listener,
                    _asynchronousDisposalLedger,
                    _windowsBluetoothAdapter,
                    _windowsOperationSystemVersion,
                    bleDeviceIdentity);

            // If the add fails, the connection that was never registered is disposed before
            // throwing, so it does not outlive this call.
            if (!Connections.TryAdd(addressToConnect, connection))
            {
                Logger.Error(
                    $"The connection to {addressToConnect} already had an entry in the connection dictionary for {ProgrammerType} {SerialNumber}");
                connection.Dispose();
                throw new InvalidOperationException(
                    $"The connection to {addressToConnect} already had an entry in the connection dictionary for {ProgrammerType} {SerialNumber}");
            }

            try
            {
                // Registration happens before connecting, so the connection is already present in
                // Connections while ConnectAsync runs; a failure removes it again.
                await connection.ConnectAsync().ConfigureAwait(false);
            }
            catch
            {
                connection.Dispose();
                Connections.TryRemove(addressToConnect, out var _);
                throw;
            }

            return connection;
        }
        catch (Exception ex)
        {
            // Both failure paths above end here, so every construct or connect failure is logged
            // with whether an identity was known, and then rethrown.
            Logger.Error($"Caught {ex.Message} attempting to construct a {nameof(WindowsBluetoothAidConnection)} for {addressToConnect}, public: {isPublicDeviceAddress}, identity known: {hadIdentity}", ex);

            bleDevice?.Dispose();

            throw;
        }
    }

    /// <summary>
    /// We actually know this, but it is not exposed. So return the OS version instead.
    /// </summary>
    public override async Task<Version> GetProgrammerFirmwareVersionAsync()
    {
        // The lock is held only for the open-state check; the version is read after it is
        // released.
        using (await _connectionLock.LockAsync().ConfigureAwait(false))
        {
            if (!IsOpen)
            {
                throw new BleProgrammerCommunicationException($"The Windows Bluetooth programmer {SerialNumber} is not connected.");
            }
        }

        // Returns the running Windows version rather than a value read from the adapter.
        return Environment.OSVersion.Version;
    }
    
    /// <summary>
    /// Always reports no identity and leaves the out value null.
    /// </summary>
    public override bool TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity programmerBleDeviceIdentity)
    {
        programmerBleDeviceIdentity = null;
        return false;
    }

    /// <summary>
    /// <inheritdoc/>
    /// This function is provided to work around Zenrovio Aid firmware issues in the device that may persist if the user forgets
    /// a bond on the Aid and then clicks Learn again, resulting in a second key exchange which will fail.
    /// </summary>
    /// <param name="bleDeviceIdentity">Device to remove.</param>
    protected override async Task ModifyOrClearResolvingListCallbackAsync(IBleDeviceIdentity bleDeviceIdentity)
    {
        // Validation runs before the lock: an opaque identifier of another type is rejected, and
        // the identity must carry at least one of an IRK, an identity address or an opaque
        // identifier. For example, an identity with only an identity address passes, while one
        // with all three null throws ArgumentOutOfRangeException.
        bleDeviceIdentity.ThrowIfNull(nameof(bleDeviceIdentity));

        if (bleDeviceIdentity.OpaqueBleDeviceIdentifier != null && bleDeviceIdentity.OpaqueBleDeviceIdentifier.Type != OpaqueBleDeviceIdentifierType.Windows)
        {
            throw new ArgumentOutOfRangeException(nameof(bleDeviceIdentity), $"The opaque device identifier was of type {bleDeviceIdentity.OpaqueBleDeviceIdentifier.Type}, not {OpaqueBleDeviceIdentifierType.Windows}");
        }

        if (bleDeviceIdentity.IdentityResolvingKey == null)
        {
            if (!bleDeviceIdentity.IdentityAddress.HasValue)
            {
                if (bleDeviceIdentity.OpaqueBleDeviceIdentifier?.OpaqueIdentifier == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(bleDeviceIdentity),
                        "The identity address, IRK, and opaque device identifier object were all null in the provided identity. At least one must be non-null.");
                }
            }
        }
        
        // Held for the rest of the method, including the fallback unpair.
        using var lockHandle = await _connectionLock.LockAsync().ConfigureAwait(false);

        // After a disconnect the call returns quietly instead of throwing, unlike connecting.
        if (!IsOpen)
        {
            Logger.Info($"{SerialNumber} returning early from {nameof(ModifyOrClearResolvingListCallbackAsync)} since the disconnected event was raised.");
            return;
        }

        // A connection matches if its address equals the identity address, if its address resolves
        // against the identity's IRK, or if its own identity carries an equal opaque identifier.
        // With no match FirstOrDefault yields a default pair whose Value is null, so the type test
        // below fails and the manual path is taken.
        var matchingConnection = Connections.FirstOrDefault(x =>
            (bleDeviceIdentity.IdentityAddress?.Equals(x.Key) ?? false) || ConnectionHasAlreadyBeenPaired(x.Key) ||
            (x.Value?.DeviceIdentity?.OpaqueBleDeviceIdentifier?.HasNonNullValueAndIsEqualToOtherIdentifier(bleDeviceIdentity.OpaqueBleDeviceIdentifier) ?? false));

        if (matchingConnection.Value is WindowsBluetoothAidConnection matchingAidConnection)
        {
            try
            {
                Logger.Warn("ModifyOrClearResolvingListCallbackAsync called - the app must have cleared bond keys on the aid. If a disconnect happens before the reinit/DFU start update request, the aid must be power cycled while discovery is running to find it again.");
                // A successful request ends the method; the bond is removed by the connection when
                // it disconnects.
                await matchingAidConnection.DeleteBondOnDisconnectAsync().ConfigureAwait(false);
                return;
            }
            catch (Exception ex)
            {
                // The failure is not rethrown; control falls through to unpairing by opaque
                // identifier.
                Logger.Info($"Caught {ex.Message} when trying to unpair {matchingConnection.Key} through the connection instance, falling back to a manual attempt.");
            }
        }

        try
        {
            // Errors from the manual attempt are only logged, so once validation passes and the
            // lock is taken this method completes without throwing.
            await UnpairOpaqueIdentifier().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Debug($"Caught {ex.Message} attempting to unbond with {bleDeviceIdentity.OpaqueBleDeviceIdentifier.OpaqueIdentifier}", ex);
        }

        // True only when the identity has an IRK and the connection's address resolves against it;
        // with no IRK this test never matches.
        bool ConnectionHasAlreadyBeenPaired(DeviceAddress address) => bleDeviceIdentity.IdentityResolvingKey != null &&
                                                                          address.IsPrivateAddressKnownForKey(bleDeviceIdentity
                                                                              .IdentityResolvingKey);

        // Opens a device object from the stored opaque identifier string and unpairs it if the
        // system reports it paired; returns false when there is no identifier or no device object,
        // and true otherwise, including when it was not paired.
        async Task<bool> UnpairOpaqueIdentifier()
        {
            if (bleDeviceIdentity.OpaqueBleDeviceIdentifier?.OpaqueIdentifier == null)
            {
                Logger.Info("The opaque identifier in the provided identity was null, ModifyOrClearResolvingListCallbackAsync requires a non-null opaque identifier.");
                return false;
            }

            // The device object is disposed when the local function ends.
            using var bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(bleDeviceIdentity.OpaqueBleDeviceIdentifier.OpaqueIdentifier!.ToString()).AsTask().ConfigureAwait(false);
            if (bluetoothLeDevice == null)
            {
                Logger.Debug($"Could not instantiate a device for ID {bleDeviceIdentity.OpaqueBleDeviceIdentifier.OpaqueIdentifier}.");
                return false;
            }

            if (bluetoothLeDevice.DeviceInformation?.Pairing?.IsPaired == true)
            {
                // Advertisement watching is paused for the duration of the unpair request and
                // resumes when the returned handle is disposed.
                using var _ = await _listener.PauseAdvertisementWatcherAsync().ConfigureAwait(false);

                var unpairResult = await bluetoothLeDevice.DeviceInformation.Pairing.UnpairAsync().AsTask().ConfigureAwait(false);
                Logger.Info($"Unpair request result {unpairResult?.Status} for device ID {bleDeviceIdentity.OpaqueBleDeviceIdentifier.OpaqueIdentifier}");
            }
            
            return true;
        }
    }

    /// <summary>
    /// Creates the adapter and marks the programmer open; a second call while the adapter exists
    /// returns without doing anything.
    /// </summary>
    protected override async Task OpenImplementationAsync(CancellationToken cancellationToken = default)
    {
        if (_windowsBluetoothAdapter != null)
        {
            Logger.Info($"OpenAsync was called on {SerialNumber} when the programmer connection was already open.");
            return;
        }

        _windowsBluetoothAdapter = await WindowsBluetoothAdapter.CreateAsync(_info, Logger).ConfigureAwait(false);

        // IsOpen is set before the handler is attached and before the usability check, and both
        // paths below can clear it again.
        IsOpen = true;

        // Any adapter status change is treated as a disconnect, since the arguments are not
        // inspected. The event is raised on the thread pool so subscribers do not run inside the
        // adapter's callback, and the handler returns at once.
        _windowsBluetoothAdapter.AdapterConnectionStatusChangedAsync += (sender, args, token) =>
        {
            IsOpen = false;

            Logger.Info($"Received an adapter disconnected event for {SerialNumber}.");

            Task.Run(() => ProgrammerDisconnected?.Invoke(this, EventArgs.Empty), CancellationToken.None);

            return Task.CompletedTask;
        };

        // Checked after attaching the handler, so an adapter that is already unusable leaves
        // IsOpen false and the caller gets an exception.
        if (!_windowsBluetoothAdapter.AdapterUsable)
        {
            Logger.Info($"The adapter for {SerialNumber} became unusable shortly after creating it.");
            IsOpen = false;
            throw new BleProgrammerCommunicationException($"The adapter for {SerialNumber} became unusable shortly after creating it.");
        }
    }

    /// <summary>
    /// Raised on a thread-pool thread each time the adapter reports a status change after opening.
    /// </summary>
    public event EventHandler ProgrammerDisconnected;

    /// <summary>
    /// Drains Connections one entry at a time, taking whichever key comes first, until it is empty.
    /// Each removed connection is disconnected and then disposed; a disconnect error is logged and
    /// does not stop the loop. If another caller removes the chosen key first, TryRemove fails and
    /// the loop picks again.
    /// </summary>
    private async Task CloseAllConnectionsAsync()
    {
        var connection = (BLEAidConnection)null;

        while (Connections.Count > 0)
        {
            if (Connections.TryRemove(Connections.Keys.FirstOrDefault(), out connection))
            {
                try
                {
                    await connection.DisconnectAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Debug($"Disposing {nameof(WindowsBluetoothProgrammerConnection)}: caught {ex.Message} while disconnecting device {connection.Address}", ex);
                }
                finally
                {
                    connection.Dispose();
                }
            }

            connection = null;
        }
    }

    /// <summary>
    /// The order matters: cancelling the token ends running scans, clearing IsOpen makes later
    /// connects throw, and only then is the connection lock taken, so an in-flight connect
    /// completes before connections are closed.
    /// </summary>
    protected override async ValueTask DisposeAsyncCore()
    {
        _disposedTokenSource.Cancel();

        IsOpen = false;

        using var _ = await _connectionLock.LockAsync().ConfigureAwait(false);

        try
        {
            try
            {
                // Any error from closing connections is swallowed so the listener, ledger and
                // adapter are still released.
                await CloseAllConnectionsAsync().ConfigureAwait(false);
            }
            catch
            {

            }
        }
        finally
        {
            // Shared objects are released only after the connections are closed, since the
            // connections were given the listener, ledger and adapter.
            _disposedTokenSource.Dispose();
            _listener.Dispose();
            _asynchronousDisposalLedger.Dispose();

            if (_windowsBluetoothAdapter != null)
            { 
                await _windowsBluetoothAdapter.DisposeAsync().ConfigureAwait(false);
            }
        }

        // The base class is disposed last, after this class's resources.
        await base.DisposeAsyncCore().ConfigureAwait(false);
    }

    /// <summary>
    /// Implements IProgrammerConnection.ScanForDevices using the "Discovered".
    /// </summary>
    /// <returns>List of IProgrammableDevices detected during the discovery time frame</returns>
    protected override async Task<IReadOnlyCollection<IProgrammableDevice>> ScanForDevicesAsync(BleDeviceDiscoverySettings bleScanSettingsOverride = null, IProgress<IProgrammableDevice> deviceReporter = null, CancellationToken cancellationToken = default)
    {
        bleScanSettingsOverride ??= DefaultBleDeviceDiscoverySettings;

        // The scan lock is held for the whole scan, including stopping the device watcher.
        using (await _scanLock.LockAsync(cancellationToken).ConfigureAwait(false))
        {
            // This token ends the scan: it is cancelled by the caller's token, by disposal, when
            // the duration elapses, or when the first result arrives with
            // EndDiscoveryOnFirstResult set.
            using var discoveryEndedToken =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposedTokenSource.Token);

            var deviceWatcherStoppedEvent = new AsyncManualResetEvent();
            // Results keyed by address and whether it is public; a later advertisement from the
            // same key replaces the earlier device.
            var discovered = new ConcurrentDictionary<(DeviceAddress deviceAddress, bool deviceAddressIsPublic), IProgrammableDevice>();
            // Per-scan cache of pairing and aid status per address and type; a null value marks a
            // lookup that has started but not finished.
            var isPairedDictionary = new ConcurrentDictionary<WindowsBleDevicePairingInformationKey, DiscoveryIdentificationStatus?>();
            var scanSettings = bleScanSettingsOverride;
            ConcurrentDictionary<IIdentityResolvingKeyCollection, bool> filterByIrkConcurrentHashSet = null;

            // Only the two IRK-based filter modes build the key set; for other modes it stays
            // null.
            if (scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDevicesByIdentityResolvingKey || scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDevicesByIdentityResolvingKey)
            {
                filterByIrkConcurrentHashSet = new ConcurrentDictionary<IIdentityResolvingKeyCollection, bool>(2,
                    scanSettings!.IdentityResolvingKeyFilterSet.Count);

                foreach (var irk in scanSettings.IdentityResolvingKeyFilterSet)
                {
                    // Each IRK must be exactly 16 bytes; one wrong length aborts the scan before
                    // any watcher starts.
                    if (irk.Count != 16)
                    {
                        throw new ArgumentOutOfRangeException(nameof(bleScanSettingsOverride), "A provided IRK was not 16 bytes long.");
                    }

                    filterByIrkConcurrentHashSet.TryAdd(new IdentityResolvingKeyCollection(irk), true);
                }
            }

            // Per-scan cache of whether an address matched the IRK filter, so the costly
            // resolution runs once per address.
            var resolutionCache = new ConcurrentDictionary<DeviceAddress, bool>();

            // This value only sets the listener's threshold; the per-advertisement check below is
            // skipped when the setting is null.
            short signalStrengthNumber = DefaultSignalStrengthThreshold;
            if (scanSettings.SignalStrengthFilteringThreshold != null)
            {
                signalStrengthNumber = (short)scanSettings.SignalStrengthFilteringThreshold;
            }

            // The device watcher's handlers only log, except Stopped, which releases the wait in
            // the final cleanup.
            var _deviceWatcher = DeviceInformation.CreateWatcher(BluetoothDevice.GetDeviceSelector());

            _deviceWatcher.Updated += (snd, arg) =>
            {
                Logger.Info($"Updated {arg.Id}:{arg.Kind}");
            };

            _deviceWatcher.Added += (snd, arg) =>
            {
                Logger.Info($"Added: {arg.Id}:{arg.Kind}, is paired: {arg.Pairing.IsPaired}");
            };

            _deviceWatcher.Stopped += (snd, arg) =>
            {
                Logger.Info($"Discovery Device Watcher stopped");
                deviceWatcherStoppedEvent.Set();
            };

            _deviceWatcher.EnumerationCompleted += (snd, arg) =>
            {
                Logger.Info($"Discovery Device Watcher enumeration complete");
            };

            Logger.Info($"Starting Discovery Device Watcher");
            // Started before advertisement watching and stopped in the finally block below,
            // whether the scan succeeds or throws.
            _deviceWatcher.Start();

            try
            {
                // Passive or active scanning follows the settings; disposing the returned handle
                // at the end of this block ends this scan's use of the listener.
                using (await _listener.StartOrRestartWatchingAdvertisementsAsync(
                        scanSettings.PassiveDiscovery
                            ? BluetoothLEScanningMode.Passive
                            : BluetoothLEScanningMode.Active,
                        signalStrengthNumber)
                    .ConfigureAwait(false))
                {
                    // Advertisements are queued in arrival order and handled by a single consumer,
                    // so at most one ProcessAdvertisementAsync call runs at a time.
                    var advertisementsInOrderReceived = new AsyncProducerConsumerQueue<BluetoothLEAdvertisementReceivedEventArgs>();

                    void EnqueueAdvertisement(IWindowsAdvertisementCacheAndListener sender, BluetoothLEAdvertisementReceivedEventArgs args) => advertisementsInOrderReceived.Enqueue(args);

                    // Subscribed only after watching starts and removed in the finally block
                    // below.
                    _listener.Received += EnqueueAdvertisement;

                    var advertisementProcessingTask = ProcessAdvertisementsInOrderAsync();

                    try
                    {
                        // Waits for the discovery duration; an early end through the linked token
                        // lands in the catch.
                        await Task.Delay(scanSettings.DiscoveryDuration, discoveryEndedToken.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // Caller cancellation rethrows as OperationCanceledException and disposal
                        // as ObjectDisposedException; an early end from the first result falls
                        // through and returns results normally.
                        cancellationToken.ThrowIfCancellationRequested();
                        if (_disposedTokenSource.IsCancellationRequested)
                            throw new ObjectDisposedException("The Windows Bluetooth programmer instance was disposed while scanning");
                    }
                    finally
                    {
                        // Cancelling stops the consumer, and awaiting it ensures no advertisement
                        // is still being added to the results when they are copied.
                        discoveryEndedToken.Cancel();

                        _listener.Received -= EnqueueAdvertisement;

                        await advertisementProcessingTask.ConfigureAwait(false);
                    }

                    // Returns a snapshot of the results; a scan that found nothing gives an empty
                    // collection.
                    return [.. discovered.Values];

                    async Task ProcessAdvertisementsInOrderAsync()
                    {
                        // Runs until the scan token is cancelled; a cancelled dequeue ends the
                        // loop, and other errors are ignored unless the scan has ended.
                        while(!discoveryEndedToken.IsCancellationRequested)
                        {
                            try
                            {
                                var arg = await advertisementsInOrderReceived.DequeueAsync(discoveryEndedToken.Token).ConfigureAwait(false);

                                await ProcessAdvertisementAsync(arg).ConfigureAwait(false);
                            }
                            catch (OperationCanceledException)
                            {
                                break;
                            }
                            catch
                            {
                                if(discoveryEndedToken.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The wait for the Stopped event takes no token, so watcher shutdown completes
                // before the scan lock is released.
                _deviceWatcher.Stop();
                if (_deviceWatcher.Status != DeviceWatcherStatus.Stopped)
                {
                    // ReSharper disable once MethodSupportsCancellation
                    await deviceWatcherStoppedEvent.WaitAsync().ConfigureAwait(false);
                }
            }

            // Filters one advertisement and, if it passes, records and reports it. Checks run in
            // this order: scan ended, first result already found, signal strength, manufacturer
            // data, the cached pairing lookup, identifier filters and the aid check. Every
            // exception is caught and logged so one bad advertisement does not end the scan.
            async Task ProcessAdvertisementAsync(BluetoothLEAdvertisementReceivedEventArgs arg)
            {
                try
                {
                    bool isPaired;
                    bool isReliablyKnownToBeAZenrovioAid;
                    string deviceId;

                    Logger.Debug(
                        $"Discovered device {new DeviceAddress(arg.BluetoothAddress)}:{arg.BluetoothAddressType} with RSSI :{arg.RawSignalStrengthInDBm}, connectable: {arg.IsConnectable}");

                    if (discoveryEndedToken.IsCancellationRequested)
                        return;
                    // With EndDiscoveryOnFirstResult, any advertisement after the first result is
                    // ignored.
                    if (scanSettings.EndDiscoveryOnFirstResult && !discovered.IsEmpty)
                        return;

                    // For example, with a threshold of -80, an advertisement at -85 dBm is dropped
                    // and one at -75 dBm continues.
                    if (scanSettings.SignalStrengthFilteringThreshold != null &&
                        arg.RawSignalStrengthInDBm < (double)scanSettings.SignalStrengthFilteringThreshold)
                        return;

                    IReadOnlyList<BluetoothLEManufacturerData> manufacturerSpecificAdData = default;

                    // When a company ID is set, the matching manufacturer data is kept for the
                    // pairing lookup below; when the exclusion flag is set, an advertisement
                    // without that block is not dropped here.
                    if (scanSettings.ManufacturerSpecificAdvertisementDataCompanyId != null)
                    {
                        manufacturerSpecificAdData = arg.Advertisement?.GetManufacturerDataByCompanyId((ushort)scanSettings.ManufacturerSpecificAdvertisementDataCompanyId);

                        if (!scanSettings.ExcludePreviouslyBondedDevicesFromCompanyIdFilter) //Previously paired devices may not advertise the md block
                        {
                            if ((manufacturerSpecificAdData?.Count ?? 0) < 1)
                                return;
                        }
                    }

                    var address = new DeviceAddress(arg.BluetoothAddress);

                    IBleDeviceIdentity bleDeviceIdentity = null;
                    // The identity store is queried with a random-address flag; the address type
                    // is also kept in the pairing and result keys.
                    bool haveIdentity =
                        IdentityStoreDictionary.TryGetValue(address, arg.BluetoothAddressType == BluetoothAddressType.Random,
                            out bleDeviceIdentity);

                    var deviceAddressIsPublic = arg.BluetoothAddressType == BluetoothAddressType.Public;

                    var pairingInformationKey = new WindowsBleDevicePairingInformationKey(arg.BluetoothAddress, arg.BluetoothAddressType);

                    DiscoveryIdentificationStatus? pairingInformation;

                    // The first advertisement from an address and type claims the cache slot with
                    // null and runs the lookup; later ones reuse the stored status, and any that
                    // find the slot still null are dropped.
                    if (isPairedDictionary.TryGetValue(pairingInformationKey, out pairingInformation))
                    {
                        if (!pairingInformation.HasValue)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (!isPairedDictionary.TryAdd(pairingInformationKey, null))
                        {
                            return;
                        }

                        (isPaired, isReliablyKnownToBeAZenrovioAid, deviceId) = await TryDeterminePairingStatusAndTypeAsync(pairingInformationKey, manufacturerSpecificAdData, arg.Advertisement, scanSettings).ConfigureAwait(false);

                        //store the pairing information from the bond key scan or attrib read to prevent reading each time
                        pairingInformation = isPairedDictionary.AddOrUpdate(pairingInformationKey, new DiscoveryIdentificationStatus(isPaired, isReliablyKnownToBeAZenrovioAid, deviceId), (x, y) => new DiscoveryIdentificationStatus(isPaired, isReliablyKnownToBeAZenrovioAid, deviceId));
                    }

                    // Even if using private address resolution, if the identity is known, use the paired device instance in all cases.
                    if (pairingInformation?.IsPaired == true && !haveIdentity)
                    {
                        // A paired device with no stored identity gets one holding only the system
                        // device ID as a Windows opaque identifier at version 1.0, so the reported
                        // device carries the system's identifier for its bond.
                        if (!string.IsNullOrEmpty(pairingInformation.Value.OpaqueIdentifierIfPaired))
                        {
                            bleDeviceIdentity = new BleDeviceIdentity(null, null, null, new OpaqueBleDeviceIdentifier(_opaqueIdentifierVersion, pairingInformation.Value.OpaqueIdentifierIfPaired, OpaqueBleDeviceIdentifierType.Windows));
                        }
                    }

                    // Despite its name, this records a match for whichever identifier filter is
                    // active, address or IRK.
                    bool matchesResolvedIrkFilter = false;

                    if (scanSettings.FilterByDeviceIdentifierOption != BleIdentifierFilterOption.NoIdentifierFiltering)
                    {
                        // fast first pass check for identity address match.
                        if (scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses ||
                            scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDeviceAddresses)
                        {
                            // Matches either the advertised address or, when an identity is known,
                            // its identity address.
                            matchesResolvedIrkFilter = scanSettings.DeviceAddressFilterSet.Contains(address) ||
                                                       (bleDeviceIdentity?.IdentityAddress != null && scanSettings.DeviceAddressFilterSet.Contains(bleDeviceIdentity.IdentityAddress.Value));
                        }
                        // super slow check that the address matches at least one known IRK. Only happens when there is no identity available in the dictionary
                        // or during discovery. The resolution cache results are not stored in the identity dictionary because we do not know for sure which
                        // aid we found, not until the connection is established.
                        else if (scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDevicesByIdentityResolvingKey ||
                                 scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDevicesByIdentityResolvingKey)
                        {
                            // A cached result skips all IRK work for a repeated address.
                            var addressWasCached = resolutionCache.TryGetValue(address, out var addressResolved);

                            if (addressWasCached)
                            {
                                matchesResolvedIrkFilter = addressResolved;
                            }
                            else
                            {
                                // A known identity whose IRK is in the filter set matches
                                // directly, without resolving the address.
                                if (bleDeviceIdentity?.IdentityResolvingKey != null &&
                                    filterByIrkConcurrentHashSet?.ContainsKey(bleDeviceIdentity
                                        .IdentityResolvingKey) == true)
                                {
                                    matchesResolvedIrkFilter = true;
                                }

                                // Only random addresses with no known IRK are tried against each
                                // filter IRK, stopping at the first that resolves; public
                                // addresses never match this way.
                                if (bleDeviceIdentity?.IdentityResolvingKey == null &&
                                    arg.BluetoothAddressType == BluetoothAddressType.Random &&
                                    filterByIrkConcurrentHashSet != null)
                                {
                                    foreach (var irk in filterByIrkConcurrentHashSet.Keys)
                                    {
                                        if (address.IsPrivateAddressKnownForKey(irk))
                                        {
                                            matchesResolvedIrkFilter = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            //If not found, this call resolves the address so cache it.
                            if (!addressWasCached)
                            {
                                // Both matches and misses are cached for the rest of the scan.
                                resolutionCache[address] = matchesResolvedIrkFilter;
                            }
                        }

                        // Allow-list modes drop anything that did not match.
                        if (scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses ||
                            scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDevicesByIdentityResolvingKey)
                        {
                            if (!matchesResolvedIrkFilter)
                            {
                                return;
                            }
                        }

                        // Block-list modes drop anything that did match.
                        if ((scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDeviceAddresses ||
                             scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDevicesByIdentityResolvingKey) && matchesResolvedIrkFilter)
                        {
                            return;
                        }
                    }

                    // Unless the option is none, it is assumed that something in the experience layer either explicitly
                    // knows this is a Zenrovio aid or is using a resolution based filter that will match other types of hearing aids.
                    // The other filters can also filter for non-hearing aid devices directly. Option None bypasses that setting.

                    if (!pairingInformation.Value.IsZenrovioAid)
                    {
                        if (scanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.NoIdentifierFiltering ||
                            !matchesResolvedIrkFilter)
                        {
                            return;
                        }
                    }

                    var manufacturerCompatibleAds = ConvertWindowsAdsToZenrovioAds(arg.Advertisement);

                    // Public addresses are reported as public; otherwise the random subtype is
                    // derived from the address itself.
                    var ble4Or5DeviceInformation = new LimitedBondKeyAccessBleDiscoveryInformation(address,
                        arg.BluetoothAddressType == BluetoothAddressType.Public
                            ? BleDeviceAddressType.Public
                            : address.GetSubTypeOfRandomAddress(),
                        arg.RawSignalStrengthInDBm,
                        manufacturerCompatibleAds,
                        arg.IsConnectable,
                        arg.IsScannable,
                        bleDeviceIdentity);

                    IProgrammableDevice programmableDevice = new LimitedBondKeyAccessBleProgrammableDevice(this,
                        ble4Or5DeviceInformation,
                        Logger);

                    bool wasInDictionary = false;

                    // The latest advertisement replaces any earlier device for the same key, and
                    // the update callback records that the key already existed.
                    discovered.AddOrUpdate((address, deviceAddressIsPublic), programmableDevice, (x, y) =>
                    {
                        wasInDictionary = true;
                        return programmableDevice;
                    });

                    // Reports every accepted advertisement unless OnlyReportUniqueDevicesOnce is
                    // set, in which case only the first for each address and type is reported.
                    if (!scanSettings.OnlyReportUniqueDevicesOnce || !wasInDictionary)
                    {
                        deviceReporter?.Report(programmableDevice);
                    }

                    // Cancelling the scan token ends the delay early and stops the consumer after
                    // this call returns.
                    if (scanSettings.EndDiscoveryOnFirstResult)
                    {
                        try
                        {
                            discoveryEndedToken?.Cancel();
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Caught unhandled exception {ex.Message} in {ProgrammerType}:{SerialNumber}'s advertisement watcher callback.", ex);
                }
            }
        }
    }

    /// <summary>
    /// Decides whether an address is paired and whether it is an aid, and returns the system device
    /// ID when paired. Manufacturer data for the company ID settles the aid question at once;
    /// otherwise a paired device is checked by appearance and then by a cached GATT service lookup.
    /// Exceptions are logged and the values found before them are returned.
    /// </summary>
    private async Task<(bool isPaired, bool isReliablyKnownToBeAZenrovioAid, string deviceId)> TryDeterminePairingStatusAndTypeAsync(WindowsBleDevicePairingInformationKey addressInformation, IReadOnlyList<BluetoothLEManufacturerData> manufacturerSpecificAdData, BluetoothLEAdvertisement advertisement, BleDeviceDiscoverySettings bleScanSettingsOverride)
    {
        var deviceId = (string)null;
        
        // Falls back to reading the block from the advertisement, using the settings' company ID
        // or the built-in default when none is set.
        manufacturerSpecificAdData = manufacturerSpecificAdData ?? advertisement?.GetManufacturerDataByCompanyId(bleScanSettingsOverride.ManufacturerSpecificAdvertisementDataCompanyId ?? (ushort)186);
        
        bool isReliablyKnownToBeAZenrovioAid = manufacturerSpecificAdData?.Count > 0;

        var isPaired = false;

        try
        {
            // The device object is disposed on return; a null result means not paired, with the
            // aid flag from manufacturer data alone.
            using var deviceInformation =
                await BluetoothLEDevice.FromBluetoothAddressAsync(addressInformation.Address, addressInformation.AddressType).AsTask().ConfigureAwait(false);

            if (deviceInformation == null)
            {
                return (false, isReliablyKnownToBeAZenrovioAid, null);
            }

            isPaired = deviceInformation.DeviceInformation?.Pairing?.IsPaired == true;

            if (isPaired)
            {
                // The device ID is recorded only for paired devices; it becomes the opaque
                // identifier in scan results.
                deviceId = deviceInformation.BluetoothDeviceId.ToString();
            }
            
            // Unpaired devices and devices already known from manufacturer data skip the slower
            // checks.
            if (!isPaired || isReliablyKnownToBeAZenrovioAid)
            {
                return (isPaired, isReliablyKnownToBeAZenrovioAid, deviceId);
            }

            // A paired device reporting another appearance category is returned as not an aid and
            // without its device ID; an unset category goes on to the service lookup.
            if (deviceInformation?.Appearance?.Category != null && deviceInformation.Appearance.Category != 41)
            {
                return (isPaired, false, null);
            }

            // BluetoothCacheMode.Cached reads the system's cached service list instead of querying
            // the device.
            var attributeReadResult = await deviceInformation.GetGattServicesForUuidAsync(ZenrovioBleUuids.HearingDeviceDiscoveryService.ToWindowsGuid(), BluetoothCacheMode.Cached)
                .AsTask().ConfigureAwait(false);

            // A successful lookup returning at least one service marks an aid; any other status
            // leaves it false.
            isReliablyKnownToBeAZenrovioAid = attributeReadResult.Status == GattCommunicationStatus.Success && attributeReadResult.Services?.Count>0;

            if (attributeReadResult.Status == GattCommunicationStatus.Success)
            {
                // The returned service objects are disposed since only their count was needed.
                foreach (var _ in attributeReadResult.Services)
                {
                    _.Dispose();
                }
            }
            
            
        }
        catch (Exception ex)
        {
            Logger.Debug(
                $"Caught {ex.Message} attempting to call FromBluetoothAddressAsync for {addressInformation.Address}:{addressInformation.AddressType}");
        }
        
        return (isPaired, isReliablyKnownToBeAZenrovioAid, deviceId);
    }

    /// <summary>
    /// Version stamped on opaque identifiers built from paired device IDs during scans.
    /// </summary>
    private static readonly Version _opaqueIdentifierVersion = new(1,0);

    /// <summary>
    /// Groups the advertisement's data sections by type, keeping their order within each type and
    /// copying each payload into a new array. For example, two sections of one type and one of
    /// another give two keys with lists of two and one entries; a null advertisement or no sections
    /// gives an empty dictionary.
    /// </summary>
    private static IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>>
        ConvertWindowsAdsToZenrovioAds(BluetoothLEAdvertisement adData)
    {
        if ((adData?.DataSections?.Count ?? 0) < 1)
            return new Dictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>>();

        var dictionary = new Dictionary<AdvertisingDataType, List<IBleAdvertisingData>>(adData!.DataSections.Count);

        foreach (var entry in adData.DataSections)
        {
            // Data type bytes are cast directly to the framework's enum, so values it does not
            // name keep their numeric value as keys.
            if (dictionary.TryGetValue((AdvertisingDataType) entry.DataType, out var value))
            {
                value.Add(new BleAdvertisingData((AdvertisingDataType) entry.DataType, entry.Data.ToArray()));
            }
            else
            {
                dictionary[(AdvertisingDataType) entry.DataType] = new List<IBleAdvertisingData>
                    {new BleAdvertisingData((AdvertisingDataType) entry.DataType, entry.Data.ToArray())};
            }
        }

        // The lists are exposed through the read-only interface without copying.
        return dictionary.ToDictionary(x => x.Key, x => (IReadOnlyList<IBleAdvertisingData>)x.Value);
    }
}

/// <summary>
/// The pairing and Zenrovio-aid status of one address found during a scan; OpaqueIdentifierIfPaired
/// is null when the device is not paired.
/// </summary>
public readonly struct DiscoveryIdentificationStatus
{
    public DiscoveryIdentificationStatus(bool isPaired, bool isZenrovioAid, string opaqueIdentifierIfPaired)
    {
        IsPaired = isPaired;
        IsZenrovioAid = isZenrovioAid;
        OpaqueIdentifierIfPaired = opaqueIdentifierIfPaired;
    }

    public bool IsPaired { get; }
    public bool IsZenrovioAid { get; }
    public string OpaqueIdentifierIfPaired { get; }
}
