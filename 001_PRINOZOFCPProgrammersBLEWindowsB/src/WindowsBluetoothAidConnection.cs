/*
 * Manages a single Windows BLE GATT connection to one hearing device through the WinRT Bluetooth
 * APIs, on top of the BLEAidConnection base. The constructor caches the BluetoothLEDevice, its
 * pairing state and IDs, and starts a DeviceWatcher. Connecting requests device access and builds
 * a GattSession. Paired devices go through a bond-health probe and unpaired ones through a
 * stability test. The connect then reads the version characteristic on the discovery service to
 * decide whether service discovery must be limited. Two concurrent dictionaries cache services and
 * characteristics, and every read, write, subscription and discovery checks them first.
 * _sessionAccessLock serializes use of the session and device, and _simpleFieldsLock guards the
 * flag fields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation.Metadata;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using Nito.AsyncEx;
using Guid = System.Guid;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth
{
    /// <summary>
    /// Each instance wraps one device, given as an existing BluetoothLEDevice. Once Dispose has
    /// run, every member that calls ThrowExceptionIfDisposed or
    /// ThrowExceptionIfNotConnectedOrDisposed throws instead of touching the OS objects.
    /// </summary>
    [SupportedOSPlatform("windows10.0.16299.0")]
    public class WindowsBluetoothAidConnection : BLEAidConnection
    {
        /// <summary>
        /// Upper bound passed to WithTimeout on awaited WinRT calls such as service discovery,
        /// pairing and parameter requests. The disconnect paths use half of it: (int)20 / 2 gives
        /// 10 seconds.
        /// </summary>
        internal static readonly TimeSpan ArbitraryWindowsApiTimeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Evaluated once per process, on first use. It is true only when contract version 14, the
        /// preferred-parameters type, the request method and the ConnectionParametersChanged event
        /// are all present. UpdateConnectionParametersAsync checks it before it reaches any code
        /// that names those members.
        /// </summary>
        private static readonly Lazy<bool> _apiRecentEnoughForConnectionUpdateRequests
            = new Lazy<bool>(() =>
                                 ApiInformation.IsApiContractPresent("Windows.Foundation.UniversalApiContract", 14)
                              && ApiInformation.IsTypePresent(
                                                          "Windows.Devices.Bluetooth.BluetoothLEPreferredConnectionParameters")
                              && ApiInformation.IsMethodPresent("Windows.Devices.Bluetooth.BluetoothLEDevice",
                                                                "RequestPreferredConnectionParameters")
                              && ApiInformation.IsEventPresent("Windows.Devices.Bluetooth.BluetoothLEDevice",
                                                               "ConnectionParametersChanged"));

        /// <summary>
        /// UUIDs that DiscoverServicesInternalAsync looks up one at a time when restricted
        /// discovery is on, in place of a full uncached GetGattServicesAsync. It is a HashSet, so
        /// the lookup order is not defined.
        /// </summary>
        private static readonly HashSet<Uuid> _servicesWindowsCanDiscoverSafelyOnLamarrDevices = new HashSet<Uuid>()
        {
            ZenrovioBleUuids.DeviceInformationServiceUuid, ZenrovioBleUuids.GenericAccessServiceUuid,
            ZenrovioBleUuids.PiccoloServiceUuid, ZenrovioBleUuids.ScatternetServiceUuid,
            ZenrovioBleUuids.HearingDeviceDiscoveryService
        };

        /// <summary>
        /// Length of the single Task.Delay that bounds the whole unbonded stability test. The wait
        /// for Active and the wait for a later drop both use that same delay, so the link must stay
        /// up only until five seconds after MaintainConnection was set. For example, if Active
        /// arrives at 1.2 s, the link must then hold for the remaining 3.8 s.
        /// </summary>
        private const int ConnectTimeoutInSeconds = 5;
        /// <summary>
        /// Seconds DisposeGattSessionAndDeviceConnectionAsync waits, after disposing a device that
        /// was connected, for the Disconnected status callback. A timeout is only logged.
        /// </summary>
        private const int DisconnectEventTimeoutInSeconds = 5;
        private readonly IInternalBleProgrammerConnection _internalProgrammerConnection;
        private readonly WindowsOperatingSystemVersion _windowsOperatingSystemVersion;
        /// <summary>
        /// Tracks background disposal work, keyed by address and type. CreateNewDeviceAsync refuses
        /// to build a new device while this device's key is still present.
        /// </summary>
        private readonly IAsynchronousDeviceDisposalLedger _asyncDisposalLedger;
        /// <summary>
        /// Captured once at construction, so it outlives _device being nulled. CreateNewDeviceAsync
        /// uses it to recreate the device, and it also seeds the opaque identity.
        /// </summary>
        private readonly string _deviceId;
        /// <summary>
        /// Address plus address type. It prefixes most log lines and is the key used with the
        /// disposal ledger.
        /// </summary>
        private readonly DeviceAddressAndType _deviceAddressAndType;

        // cached local instances of the OS device objects... save time, as they're expensive to get from the API
        // any time there's a problem with potentially adopting device state from the OS, they should all be cleared.
        private BluetoothLEDevice _device;
        /// <summary>
        /// Used by GattSession.FromDeviceIdAsync on both connect paths. It is captured once, so
        /// sessions can be created even after _device has been replaced.
        /// </summary>
        private BluetoothDeviceId _bluetoothDeviceId;
        /// <summary>
        /// Null until a connect path creates it. It is disposed and set back to null in
        /// DisposeGattSessionAndDeviceConnectionAsync, and MaximumTransmissionUnit reads it under
        /// the session lock.
        /// </summary>
        private GattSession _gattSession;
        /// <summary>
        /// Refreshed from the current device during connect and in EncryptAsync. UnpairAsync calls
        /// UnpairAsync on whichever instance is stored here.
        /// </summary>
        private DeviceInformationPairing _pairingInformation;
        /// <summary>
        /// Seeded from the pairing info at construction and set to true after a successful
        /// PairAsync. UnpairAsync calls into the OS only while it is true, and clears it when the
        /// result is Unpaired or AlreadyUnpaired.
        /// </summary>
        private bool _isPaired;

        /// <summary>
        /// Owns the advertisement watcher that ConnectImplementationAsync pauses for the whole
        /// session setup.
        /// </summary>
        private readonly IWindowsAdvertisementCacheAndListener _listener;
        /// <summary>
        /// Guards _device, _gattSession and the service caches across awaits. AsyncLock is not
        /// reentrant, so the methods named ...InternalAsync expect the caller to already hold it
        /// and must not take it again.
        /// </summary>
        private readonly AsyncLock _sessionAccessLock = new AsyncLock();

        private readonly ICategorizedLogger _log;
        /// <summary>
        /// Sibling logger category on the same parent. It records a debug entry before each WinRT
        /// call and a debug entry after it returns, so a hang inside the OS shows up as a missing
        /// second entry.
        /// </summary>
        private readonly ICategorizedLogger _winApiLogger;

        /// <summary>
        /// Set once, under _simpleFieldsLock, by Dispose and never reset. DisconnectAsync becomes a
        /// no-op after that point.
        /// </summary>
        private bool _disposedOrDisposing = false;
        private readonly object _simpleFieldsLock = new object();

        // all access to these "simple" fields must happen inside a _simpleFieldsLock
        // or atomically in their standalone state
        private bool _allServicesDiscovered = false;
        /// <summary>
        /// Set during connect from the firmware version read. When true, DiscoverServicesAsync
        /// walks only the limited safe set and EncryptAsync throws before any pairing attempt.
        /// </summary>
        private bool _restrictDeviceToDiscoveringLimitedServices = false;
        /// <summary>
        /// True while the bonded-device probe runs, and reset after every connect attempt. While it
        /// is set, ClearCachedStateInformation returns early, so status-driven clearing cannot tear
        /// down caches mid-probe.
        /// </summary>
        private bool _doingInitialConnectToCheckForLostBond = false;
        /// <summary>
        /// Set when a cached service read does not return in time and the device is handed to
        /// background disposal. Cleanup then skips the disconnect wait, unpair and Dispose on
        /// _device, and DeleteBondOnDisconnectAsync throws. It is cleared only when the ledger
        /// rejects the hand-off and the disposal runs inline.
        /// </summary>
        private bool _avoidCallingIntoDeviceApiDuringCleanup = false;
        /// <summary>
        /// Read by the session cleanup, which calls UnpairAsync(true) before disposing the device.
        /// A successful unpair clears it.
        /// </summary>
        private bool _unpairOnNextDisconnect = false;
        /// <summary>
        /// An int rather than a bool so it can be paired with explicit memory barriers. It is 1
        /// only while cleanup is waiting for the Disconnected callback, and the status handler sets
        /// _disconnectEvent only when it is nonzero.
        /// </summary>
        private int _waitForDisconnectEventFlag = 0;

        private readonly AsyncManualResetEvent _disconnectEvent = new AsyncManualResetEvent();
        /// <summary>
        /// The adapter's AdapterConnectionStatusChangedAsync event drives DisconnectAsync.
        /// ConnectToBleDeviceImplementationAsync refuses to run when the adapter reports it is not
        /// usable.
        /// </summary>
        private readonly IWindowsBluetoothAdapter _adapter;

        /// <summary>
        /// A key mapped to null marks a service that is known to be absent: a ProtocolError during
        /// discovery or a failed lookup. A missing key means the service was never asked about.
        /// TearDownServicesAndCharacteristics removes both kinds of entry.
        /// </summary>
        private readonly ConcurrentDictionary<Uuid, IWindowsGattService> _services
            = new ConcurrentDictionary<Uuid, IWindowsGattService>();

        /// <summary>
        /// Keyed by service and characteristic UUID. It is filled by
        /// CacheCommonZenrovioCharacteristicsAndServicesAsync and by single lookups. Teardown
        /// removes the ValueChanged handler from each entry before clearing it.
        /// </summary>
        private readonly ConcurrentDictionary<(Uuid serviceUuid, Uuid characteristicUuid), IWindowsGattCharacteristic>
            _characteristics
                = new ConcurrentDictionary<(Uuid, Uuid), IWindowsGattCharacteristic>();

        /// <summary>
        /// Filtered to this device's address and kept for the instance's whole lifetime. Only its
        /// Stopped handler does more than log, and Dispose stops it.
        /// </summary>
        private readonly DeviceWatcher _deviceWatcher;
        /// <summary>
        /// Set by DeviceWatcherStopped. Dispose waits on it for up to three seconds after calling
        /// Stop.
        /// </summary>
        private readonly AsyncManualResetEvent _watcherStoppedEvent = new AsyncManualResetEvent();

        /// <summary>
        /// bleDevice is dereferenced in the base-constructor arguments, so a null device fails
        /// there, before the field assignments below.
        /// </summary>
        public WindowsBluetoothAidConnection(IInternalBleProgrammerConnection bleProgrammerConnection,
                                             BluetoothLEDevice bleDevice,
                                             IBleConnectionParameters connectionParameters,
                                             ICategorizedLogger log,
                                             IWindowsAdvertisementCacheAndListener windowsAdvertisementCacheAndListener,
                                             IAsynchronousDeviceDisposalLedger disposalLedger,
                                             IWindowsBluetoothAdapter adapter,
                                             WindowsOperatingSystemVersion windowsOperatingSystemVersion,
                                             IBleDeviceIdentity knownIdentity = null)
            : base(bleProgrammerConnection,
                   new DeviceAddress(bleDevice.ThrowIfNull(nameof(bleDevice)).BluetoothAddress),
                   bleDevice.BluetoothAddressType == BluetoothAddressType.Public,
                   connectionParameters,
                   default(Side),
                   knownIdentity)
        {
            _internalProgrammerConnection = bleProgrammerConnection;
            _device = bleDevice.ThrowIfNull(nameof(bleDevice));
            _asyncDisposalLedger = disposalLedger.ThrowIfNull(nameof(disposalLedger));
            // Snapshot of the pairing state when the instance is built. Connect and EncryptAsync
            // refresh _pairingInformation later, but _isPaired changes only through pairing and
            // unpairing.
            this._pairingInformation = bleDevice.DeviceInformation.Pairing;
            this._isPaired = this._pairingInformation.IsPaired;
            _deviceId = _device.DeviceId;
            _bluetoothDeviceId = _device.BluetoothDeviceId;
            // Combines the base DeviceAddress, built from bleDevice.BluetoothAddress, with the OS
            // address type. The pair is needed later for FromBluetoothAddressAsync.
            _deviceAddressAndType = new DeviceAddressAndType(DeviceAddress, _device.BluetoothAddressType);
            // Falls back to a shared logger bound to the WindowsBLE category when none is
            // supplied.
            _log = log
                ?? Logger.Common().BindCategory("WindowsBLE");
            _winApiLogger = _log.ParentLogger.BindCategory("WindowsBLE_API");
            _listener = windowsAdvertisementCacheAndListener.ThrowIfNull(nameof(windowsAdvertisementCacheAndListener));
            _adapter = adapter.ThrowIfNull(nameof(adapter));
            _windowsOperatingSystemVersion =
                windowsOperatingSystemVersion.ThrowIfNull(nameof(windowsOperatingSystemVersion));

            // Both handlers are attached before the watcher starts. The device handler is attached
            // again to each new BluetoothLEDevice that ConnectImplementationAsync creates.
            _adapter.AdapterConnectionStatusChangedAsync += AdapterDisconnectedAsync;
            _device.ConnectionStatusChanged += DeviceStatusChangedOnWindowsBleConnectionInstance;

            // Built only when no known identity was passed. The opaque identifier wraps the OS
            // device ID string with identifier version 1.0.
            DeviceIdentity ??= new BleDeviceIdentity(null, null, null,
                new OpaqueBleDeviceIdentifier(new Version(1, 0), _deviceId,
                    OpaqueBleDeviceIdentifierType.UniqueDeviceProgrammerSystemIdentifierDefiniteIntendedSingleUse));
            
            // Both properties are get-only, so they keep the pairing state seen at construction. A
            // later PairAsync or UnpairAsync does not change them.
            BondExists = IsEncrypted = _pairingInformation.IsPaired;

            // The selector is built from the 64-bit form of the address, so the watcher reports
            // only this device.
            _deviceWatcher = DeviceInformation.CreateWatcher(
                BluetoothLEDevice.GetDeviceSelectorFromBluetoothAddress(_deviceAddressAndType.Address.ToUInt64()));
            _deviceWatcher.Added += DeviceWatcherAdded;
            _deviceWatcher.Updated += DeviceWatcherUpdated;
            _deviceWatcher.Removed += DeviceWatcherRemoved;
            _deviceWatcher.Stopped += DeviceWatcherStopped;
            // If Start throws, the watcher and adapter handlers are removed before rethrowing. The
            // device ConnectionStatusChanged subscription from the line above is not removed here.
            try
            {
                _deviceWatcher.Start();
            }
            catch (Exception ex)
            {
                _log.Error($"Caught {ex.Message} attempting to start the device watcher.", ex);
                UnsubscribeAllDeviceWatcherEvents();
                throw;
            }
        }

        /// <summary>
        /// Runs on every adapter status change, whatever adapterUsable says, and calls
        /// DisconnectAsync. Exceptions are logged and swallowed so they do not reach the adapter's
        /// event dispatch.
        /// </summary>
        private async Task AdapterDisconnectedAsync(object sender, bool adapterUsable,
                                                    CancellationToken cancellationToken = default)
        {
            _log.Info($"{_deviceAddressAndType}: The Windows Bluetooth adapter was disconnected/no longer usable.");
            try
            {
                await DisconnectAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log.Warn($"{_deviceAddressAndType}: Caught {ex.Message} calling DisconnectedAsync in the adapter disconnected event handler.");
                return;
            }
        }

        /// <summary>
        /// Removes the four watcher handlers plus the adapter handler. It is called when the
        /// constructor fails and at the end of Dispose, so a disposed instance is no longer
        /// reachable from either source.
        /// </summary>
        private void UnsubscribeAllDeviceWatcherEvents()
        {
            _deviceWatcher.Added -= DeviceWatcherAdded;
            _deviceWatcher.Updated -= DeviceWatcherUpdated;
            _deviceWatcher.Removed -= DeviceWatcherRemoved;
            _deviceWatcher.Stopped -= DeviceWatcherStopped;
            _adapter.AdapterConnectionStatusChangedAsync -= AdapterDisconnectedAsync;
        }

        /// <summary>
        /// The Removed, Updated and Added handlers only log; no connection state depends on them.
        /// </summary>
        private void DeviceWatcherRemoved(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            _log.Info($"{_deviceAddressAndType}: DeviceWatcher removed invoked.");
        }

        private void DeviceWatcherUpdated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            _log.Info($"{_deviceAddressAndType}: DeviceWatcher updated invoked.");
        }

        private void DeviceWatcherAdded(DeviceWatcher sender, DeviceInformation args)
        {
            _log.Info($"{_deviceAddressAndType}: DeviceWatcher added invoked.");
        }

        /// <summary>
        /// Releases the bounded wait in Dispose.
        /// </summary>
        private void DeviceWatcherStopped(DeviceWatcher sender, object args)
        {
            _log.Info($"{_deviceAddressAndType}: DeviceWatcher stopped invoked.");
            _watcherStoppedEvent.Set();
        }

        /// <summary>
        /// The interval, timeout and latency arguments are not read here. The early return checks
        /// only that the state is not Disconnected, and it does so before taking the connect lock.
        /// </summary>
        protected override async Task ConnectToBleDeviceImplementationAsync(double connectionInterval,
                                                                            int supervisionTimeout,
                                                                            int latency = 0)
        {
            ThrowExceptionIfDisposed();
            _log.Info($"{_deviceAddressAndType}: {nameof(ConnectToBleDeviceImplementationAsync)} called on {ProgrammerId}");
            if (ConnectionState != ConnectionState.Disconnected)
            {
                _log.Info($"{_deviceAddressAndType}: Already connected to this device on {ProgrammerId}");
                return;
            }

            bool connectWasSuccessful = false;
            // Held for the whole attempt, including cleanup after a failure, so a second connect
            // cannot start on half-built state.
            using (await AcquireConnectLockForConnectionAttemptAsync().ConfigureAwait(false))
            {
                Exception firstAttemptException = null;
                // Initialized only so the log below has a value; its value does not affect the
                // rest of the method.
                BluetoothConnectionStatus connectionStatus = BluetoothConnectionStatus.Connected;
                // Fails fast, before any WinRT call, when the adapter reports it is unusable.
                if (!_adapter.AdapterUsable)
                {
                    _log.Info($"{_deviceAddressAndType}: The Windows Bluetooth adapter is not connected or functioning.");
                    throw new BLEDeviceCommunicationException($"{_deviceAddressAndType}: The Windows Bluetooth adapter is not connected or functioning.");
                }
                try
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Calling into {nameof(_device.ConnectionStatus)}");
                    connectionStatus = _device.ConnectionStatus;
                }
                finally
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from calling into {nameof(_device.ConnectionStatus)}");
                }
                _log.Info($"{_deviceAddressAndType}: Current {nameof(BluetoothLEDevice)} connection status is {connectionStatus}");

                // The exception is captured rather than propagated so that the flag reset and
                // cleanup below run first.
                try
                {
                    await ConnectImplementationAsync().ConfigureAwait(false);
                    connectWasSuccessful = true;
                }
                catch (Exception ex)
                {
                    firstAttemptException = ex;
                }

                // Cleared whatever the outcome, so ClearCachedStateInformation resumes clearing
                // caches after this point.
                lock (_simpleFieldsLock)
                {
                    _doingInitialConnectToCheckForLostBond = false;
                }

                // Cleanup disposes the session and device and nulls _device, so the next attempt
                // goes through CreateNewDeviceAsync.
                if (!connectWasSuccessful)
                {
                    await CleanUpDisposableFieldsAsync(true).ConfigureAwait(false);
                }

                if (firstAttemptException != null)
                {
                    // ExceptionDispatchInfo rethrows the captured exception with its original
                    // stack trace, after cleanup has run.
                    ExceptionDispatchInfo.Capture(firstAttemptException).Throw();
                }
            }

            // Checked after the connect lock is released. A disconnect that the base class
            // recorded during the attempt turns an apparently successful connect into a full
            // cleanup plus BLEDeviceNotConnectedException.
            if (await WasDisconnectEventRaisedDuringConnectionAsync().ConfigureAwait(false) || !connectWasSuccessful)
            {
                await CleanUpDisposableFieldsAsync(true).ConfigureAwait(false);
                throw new BLEDeviceNotConnectedException(
                    $"{_deviceAddressAndType}: Disconnected during or shortly after the connection attempt.");
            }
        }

        /// <summary>
        /// Recreates the device if needed, requests access, then builds a GattSession by the bonded
        /// or unbonded route with advertisements paused. It then reads the version characteristic
        /// and sets Connected. It takes _sessionAccessLock three separate times, so other callers
        /// may run between phases. Each failure throws to ConnectToBleDeviceImplementationAsync,
        /// which does the cleanup.
        /// </summary>
        private async Task ConnectImplementationAsync()
        {
            ThrowExceptionIfDisposed();
            using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
            {
                // _device is null after a previous cleanup, so a reconnect on the same instance
                // needs a fresh BluetoothLEDevice.
                if (_device == null)
                {
                    if (!await CreateNewDeviceAsync().ConfigureAwait(false))
                    {
                        _log.Info($"{_deviceAddressAndType}: Windows could not create a {nameof(BluetoothLEDevice)} from the BLE address or device ID {_deviceId}");
                    }

                    // The old instance's handler was removed during cleanup, so the new instance
                    // needs its own subscription for disconnect detection.
                    _device.ConnectionStatusChanged += DeviceStatusChangedOnWindowsBleConnectionInstance;
                }
            }

            // this step is actually important, even if we've already paired with the device: If we don't do this, then future ScanAdvertisements during this programming session will fail since the device will be inaccessible
            try
            {
                _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(BluetoothLEDevice.RequestAccessAsync)}");
                var requestResult = await _device.RequestAccessAsync().AsTask().ConfigureAwait(false);
                // Any result other than Allowed aborts the connect with a communication exception.
                if (requestResult != DeviceAccessStatus.Allowed)
                {
                    _log.Error(
                        $"{_deviceAddressAndType}: The Windows API returned result {requestResult} when attempting to request access to {_deviceAddressAndType}");
                    throw new BLEDeviceCommunicationException(
                        $"{_deviceAddressAndType}: The Windows API returned result {requestResult} when attempting to request access to {_deviceAddressAndType}");
                }
            }
            finally
            {
                _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from {nameof(BluetoothLEDevice.RequestAccessAsync)}");
            }
            // The bonded or unbonded route is chosen from the current device's pairing info, not
            // from _isPaired.
            var isPaired = _device.DeviceInformation.Pairing.IsPaired;
            _pairingInformation = _device.DeviceInformation.Pairing;
            // Disposing the handle returned here resumes the advertisement watcher, so scanning
            // stays paused through both session routes.
            using (await _listener.PauseAdvertisementWatcherAsync().ConfigureAwait(false))
            {
                // This manages the bond or attempts to recreate it if necessary
                if (isPaired)
                {
                    // this is done inside a lock too.
                    using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                    {
                        // CreateSessionIfBondedDeviceIsUsableAsync either returns a session or
                        // throws for a lost bond or an unresponsive cache. A session that is not
                        // Active at this point still aborts the connect.
                        _gattSession = await CreateSessionIfBondedDeviceIsUsableAsync().ConfigureAwait(false);
                        if (_gattSession.SessionStatus != GattSessionStatus.Active)
                        {
                            _log.Error(
                                $"{_deviceAddressAndType}: The device is not connected prior to the Versions GATT characteristic read.");
                            throw new BLEDeviceNotConnectedException(
                                $"{_deviceAddressAndType}: The device is not connected prior to the Versions GATT characteristic read.");
                        }
                    }
                }
                else
                {
                    try
                    {
                        _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(GattSession.FromDeviceIdAsync)}");
                        _gattSession = await GattSession.FromDeviceIdAsync(_bluetoothDeviceId).AsTask().ConfigureAwait(false);
                    }
                    finally
                    {
                        _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from {nameof(GattSession.FromDeviceIdAsync)}");
                    }

                    // Both events are local to this attempt and are signaled only by the handler
                    // below.
                    var connected = new AsyncManualResetEvent();
                    var disconnectedAfterConnectedEvent = new AsyncManualResetEvent();
                    // Starts at the integer value of the current status. GattSessionStatus.Closed
                    // is 0, so the flag is already nonzero when the session was Active at
                    // creation, and a drop then counts without a fresh Active.
                    var statusWasActiveAtLeastOnceFlag = (int) _gattSession.SessionStatus;
                    // Active sets the flag and the connected event. Any other status counts as a
                    // disconnect only after Active has been seen. This stops the initial Closed
                    // state from failing the test.
                    void GattSessionOnSessionStatusChanged(GattSession sender, GattSessionStatusChangedEventArgs arg)
                    {
                        if (arg.Status == GattSessionStatus.Active)
                        {
                            Interlocked.Exchange(ref statusWasActiveAtLeastOnceFlag, 1);
                            connected.Set();
                        }
                        else
                        {
                            // Makes sure the flag written with Interlocked on another callback
                            // thread is read fresh here.
                            Thread.MemoryBarrier();
                            if (statusWasActiveAtLeastOnceFlag > 0)
                            {
                                disconnectedAfterConnectedEvent.Set();
                            }
                        }
                    }

                    _gattSession.SessionStatusChanged += GattSessionOnSessionStatusChanged;
                    try
                    {
                        _log.Info($"{_deviceAddressAndType}: Setting {nameof(GattSession.MaintainConnection)} to true.");
                        try
                        {
                            // Asks Windows to establish and hold the link. That is what raises the
                            // status changes the handler waits for.
                            _gattSession.MaintainConnection = true;
                        }
                        finally
                        {
                            _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from setting {nameof(GattSession.MaintainConnection)} to true.");
                        }
                        TimeSpan maxWaitTime = TimeSpan.FromSeconds(ConnectTimeoutInSeconds);
                        // One token cancels all three waits, so whichever branch wins releases the
                        // waits that are still pending.
                        using (CancellationTokenSource cts = new CancellationTokenSource())
                        {
                            Task delayTask = Task.Delay(maxWaitTime, cts.Token);
                            Task connectedTask = connected.WaitAsync(cts.Token);
                            Task disconnectedTask = disconnectedAfterConnectedEvent.WaitAsync(cts.Token);

                            var gattConnectionLivenessTest = Task.WhenAny(delayTask, connectedTask, disconnectedTask)
                                                                 .ConfigureAwait(false);
                            // ReSharper disable once MethodHasAsyncOverload
                            var finishedFirst = await gattConnectionLivenessTest;

                            // Connected first: now race only the disconnect against the same
                            // five-second delay. A drop before the delay ends fails the test.
                            if (finishedFirst == connectedTask)
                            {
                                var disconnectSensitiveWindowsTask = Task.WhenAny(delayTask, disconnectedTask)
                                                                         .ConfigureAwait(false);
                                // ReSharper disable once MethodHasAsyncOverload
                                var disconnectSensitiveTaskResultTask = await disconnectSensitiveWindowsTask;
                                cts.Cancel();
                                if (disconnectSensitiveTaskResultTask == disconnectedTask)
                                {
                                    _log.Error(
                                        $"{_deviceAddressAndType}: Did not pass the unbonded device connection stability test. " +
                                        "It may have left its bondable window, or may need to be reset if it was manually unpaired recently.");
                                    throw new BLEDeviceNotConnectedException(
                                        $"{_deviceAddressAndType}: Did not pass the unbonded device connection stability test. " +
                                        "It may have left its bondable window, or may need to be reset if it was manually unpaired recently.");
                                }
                                else
                                {
                                    _log.Info($"{_deviceAddressAndType}: Transitioned to the connected state from the disconnected state and remained connected for at least {ConnectTimeoutInSeconds} seconds.");
                                }
                            }
                            else if (finishedFirst == disconnectedTask)
                            {
                                cts.Cancel();
                                _log.Error(
                                    $"{_deviceAddressAndType}: Did not pass the unbonded device connection stability test. " +
                                    "It may have left its bondable window, or may need to be reset if it was manually unpaired recently.");
                                throw new BLEDeviceNotConnectedException(
                                    $"{_deviceAddressAndType}: Did not pass the unbonded device connection stability test. " +
                                    "It may have left its bondable window, or may need to be reset if it was manually unpaired recently.");
                            }
                            else
                            {
                                _log.Info($"{_deviceAddressAndType}: Setting .MaintainConnection to true did not trigger the connection establishment.");
                                cts.Cancel();
                                GattDeviceServicesResult serviceRefreshResult = null;
                                try
                                {
                                    _log.Info($"{_deviceAddressAndType}: Calling {nameof(BluetoothLEDevice.GetGattServicesForUuidAsync)} with UUID {ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid}.");
                                    serviceRefreshResult = await _device.GetGattServicesForUuidAsync(ZenrovioBleUuids
                                                                       .PiccoloAccessPoint1CharacteristicUuid
                                                                       .ToWindowsGuid(), BluetoothCacheMode.Cached)
                                                                   .AsTask()
                                                                   .ConfigureAwait(false);
                                }
                                finally
                                {
                                    _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from {nameof(BluetoothLEDevice.GetGattServicesForUuidAsync)}, status: {serviceRefreshResult?.Status}, protocol error: {serviceRefreshResult?.ProtocolError}");
                                }

                                // If the call itself throws, the exception propagates. Only a
                                // Success status reaches the session-status check.
                                var deviceIsAccessible = serviceRefreshResult.Status == GattCommunicationStatus.Success;
                                if (deviceIsAccessible)
                                {
                                    // A service returned for this UUID is logged as unexpected,
                                    // and only the first one is disposed.
                                    if (serviceRefreshResult.Services?.Count > 0)
                                    {
                                        _log.Warn($"{_deviceAddressAndType}: A service was found with UUID {ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid}, chances are something is wrong");
                                        serviceRefreshResult.Services.FirstOrDefault()?.Dispose();
                                    }
                                    // After a successful probe, the final verdict rests on whether
                                    // the session is now Active.
                                    deviceIsAccessible = _gattSession.SessionStatus == GattSessionStatus.Active;
                                    _log.Info($"{_deviceAddressAndType}: Connected after the initial {nameof(BluetoothLEDevice.GetGattServicesForUuidAsync)} call: {deviceIsAccessible}");
                                }

                                if (!deviceIsAccessible)
                                {
                                    _log.Error(
                                        $"{_deviceAddressAndType}: Did not pass the unbonded device connection stability test. " +
                                        "If this device was recently unpaired, it needs to be reset.");
                                    throw new BLEDeviceNotConnectedException(
                                        $"{_deviceAddressAndType}: Did not pass the unbonded device connection stability test. " +
                                        "If this device was recently unpaired, it needs to be reset.");
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Removed in finally, so the local events are never signaled by status
                        // changes after this method has left the unbonded path.
                        _gattSession.SessionStatusChanged -= GattSessionOnSessionStatusChanged;
                    }
                }
            }

            // There is no reason to do any of this if we can't connect.
            try
            {
                // This phase runs only after the session route succeeded. It holds the session
                // lock while discovering the discovery service and reading the version
                // characteristic.
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    var hasDiscoveryService = await DiscoverServiceByUuidInternalAsync(ZenrovioBleUuids
                                                                   .HearingDeviceDiscoveryService)
                                                               .ConfigureAwait(false);
                    // Check the protocol version, if we don't have the HDDS something is wrong
                    _log.Info($"{_deviceAddressAndType}: Hearing device discovery service found: {hasDiscoveryService}");
                    if (hasDiscoveryService)
                    {
                        // The instance is used only for its service and characteristic UUIDs and
                        // for the static parser.
                        VersionsGattCharacteristic versionCharacteristic = new VersionsGattCharacteristic(this);
                        var uncachedCharacteristicVersionProperties =
                            await GetCharacteristicPropertiesInternalAsync(
                                versionCharacteristic.CharacteristicUuid, versionCharacteristic.ServiceUuid)
                                .ConfigureAwait(false);
                        // With no version characteristic, the restriction flag is left as it was:
                        // false on first connect, or whatever a previous connect set.
                        if (uncachedCharacteristicVersionProperties == null)
                        {
                            _log.Warn(
                                $"{_deviceAddressAndType}: The device had the Hearing Device Discovery Service, but didn't have the Version characteristic {ZenrovioBleUuids.HearingAidVersionCharacteristicUuid}. At the very least, it probably isn't a Lamarr device.");
                        }
                        else
                        {
                            var versionWindowsCharacteristic =
                                await TryGetCharacteristicOnServiceByUuidOnlyInternalAsync(
                                          versionCharacteristic.ServiceUuid,
                                          versionCharacteristic.CharacteristicUuid)
                                      .ConfigureAwait(false);
                            var versionData = await versionWindowsCharacteristic
                                                    .ReadAsync()
                                                    .ConfigureAwait(false);
                            var parsed = VersionsGattCharacteristic.ParseVersionsCharacteristicData(versionData);
                            // Firmware that compares lower than the parsed threshold version turns
                            // on restricted service discovery and blocks EncryptAsync.
                            var restrictDeviceToDiscoveringLimitedServices =
                                parsed.FirmwareVersion.CompareTo(FirmwareVersion.Parse("10.0.0.11.0")) < 0;
                            lock (_simpleFieldsLock)
                            {
                                _restrictDeviceToDiscoveringLimitedServices =
                                    restrictDeviceToDiscoveringLimitedServices;
                            }

                            _log.Info($"{_deviceAddressAndType}: Must restrict service discovery and prevent bonding with this device: {restrictDeviceToDiscoveringLimitedServices}");
                        }
                    }
                    // Connected is set only when the OS also reports the device as connected at
                    // this moment. Otherwise the method throws and the caller cleans up.
                    if (_device.ConnectionStatus == BluetoothConnectionStatus.Connected)
                    {
                        SetConnectionState(ConnectionState.Connected);
                    }
                    else
                    {
                        throw new BLEDeviceNotConnectedException($"{_deviceAddressAndType}: Not connected.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in this phase is logged and rethrown unchanged; the caller owns
                // cleanup.
                _log.Error(
                    $"{_deviceAddressAndType}: Caught {ex.Message} attempting to discover/read from the version characteristic on the HDDS service",
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Runs the bonded-device probe and turns its verdict into either a usable session or an
        /// exception. A DeviceIsNoLongerBonded verdict removes the Windows pairing first. On OS
        /// builds flagged by MayBeAffectedByUnpairAsyncBug it then throws
        /// BleDeviceIdentityLostException, and otherwise a communication exception. An unresponsive
        /// GATT cache throws WindowsBleServiceCacheReadTimedOutException.
        /// </summary>
        private async Task<GattSession> CreateSessionIfBondedDeviceIsUsableAsync()
        {
            BondedDeviceApiUsability usabilityChecksResult;
            GattSession gattSession;
            // Probe for "correct" access to the GATT database
            try
            {
                try
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Subscribing to {nameof(_device.GattServicesChanged)}");
                    // Subscribed only for the length of the probe. The handler only logs, so a
                    // services-changed indication during the probe is recorded but changes
                    // nothing.
                    _device.GattServicesChanged += GattServicesChangedHandler;
                }
                finally
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from subscribing to {nameof(_device.GattServicesChanged)}");
                }

                (usabilityChecksResult, gattSession) =
                    await AttemptCachedGattServiceRetrievalToHandleLamarrFirmwareAsync().ConfigureAwait(false);
            }
            finally
            {
                try
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Unsubscribing to {nameof(_device.GattServicesChanged)}");
                    _device.GattServicesChanged -= GattServicesChangedHandler;
                }
                finally
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from unsubscribing to {nameof(_device.GattServicesChanged)}");
                }
            }

            // Any session that survives a non-usable verdict is released here, so it does not keep
            // the link open.
            if (usabilityChecksResult != BondedDeviceApiUsability.Usable && gattSession != null)
            {
                _log.Warn(
                    $"{_deviceAddressAndType}: Has a usability result of {usabilityChecksResult} but the gatt session wasn't null.");
                SetMaintainConnectionToFalseAndDisposeSession(gattSession);
            }

            if (usabilityChecksResult == BondedDeviceApiUsability.DeviceIsNoLongerBonded)
            {
                // UnpairAsync(false) lets an unpair failure propagate, and that replaces the
                // bond-lost exceptions below.
                await UnpairAsync(false).ConfigureAwait(false);
                if (_windowsOperatingSystemVersion.MayBeAffectedByUnpairAsyncBug())
                {
                    throw new BleDeviceIdentityLostException(
                        $"{_deviceAddressAndType}: The device is unbonded and we don't know the IRK, " +
                        "and we had to call UnpairAsync() so it probably needs to be power cycled for Windows to connect to it.");
                }

                throw new BLEDeviceCommunicationException(
                    $"{_deviceAddressAndType}: The device is unbonded and we don't know the IRK. The application must discover the device again and create a new connection instance.");
            }

            if (usabilityChecksResult == BondedDeviceApiUsability.ServiceCacheUnresponsive)
            {
                _log.Error(
                    $"{_deviceAddressAndType}: Accessing the Windows GATT cache timed out on a bonded device, " +
                    "it's probably a Lamarr device that was manually bonded with the PC.");
                throw new WindowsBleServiceCacheReadTimedOutException(
                    $"{_deviceAddressAndType}: May be a Lamarr device and should be manually unpaired from Windows.");
            }

            return gattSession;
        }

        /// <summary>
        /// Races two signals for up to five seconds. One is repeated session status flips after
        /// MaintainConnection is set, read as a lost bond. The other is whether a cached service
        /// lookup returns, read as whether the Windows GATT cache is usable. The session is
        /// returned only when the verdict is Usable; otherwise it has been disposed and null is
        /// returned.
        /// </summary>
        private async Task<(BondedDeviceApiUsability usabilityChecksResult, GattSession gattSession)>
            AttemptCachedGattServiceRetrievalToHandleLamarrFirmwareAsync()
        {
            var usabilityChecksResult = BondedDeviceApiUsability.Usable;
            var gattSessionDisposedEvent = new AsyncManualResetEvent();
            Task<BondedDeviceApiUsability> hearingDeviceDiscoveryServiceEnumerationTask = null;

            // This is the max time needed for the device to thoroughly connect or disconnect. When launched, our HA charger can sometimes
            // take up to ~2 seconds to lose its other connection (to the phone, for example) and engage pairing mode. Then we attempt
            // the pair, and the device can take up to 5.0 seconds to connect successfully, or disconnect with failure.
            var durationToMonitorDisconnectsFor = TimeSpan.FromSeconds(3.0);
            // Longest wait for the cached lookup before it is treated as unresponsive.
            var maxWaitForHearingDeviceDiscoveryServiceEnumeration = TimeSpan.FromSeconds(5.0);
            // These ints are captured by the local handler and updated with Interlocked, because
            // status callbacks arrive on other threads.
            var connectionStatusChangedCount = 0;
            var bluetoothConnectionStatus = 0;
            var initialStatusReceived = 0;
            AsyncManualResetEvent disconnectCountReachedEvent = new AsyncManualResetEvent();
            GattSession gattSession;
            try
            {
                _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(GattSession.FromDeviceIdAsync)}");
                gattSession = await GattSession.FromDeviceIdAsync(_bluetoothDeviceId).AsTask().ConfigureAwait(false);
            }
            finally
            {
                _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from {nameof(GattSession.FromDeviceIdAsync)}");
            }

            // The first callback after the reset below only records the status as a baseline. Each
            // later callback whose status differs from the stored one increments the counter, and
            // the third change sets the event. For example, Active, Closed, Active, Closed after
            // the baseline gives counts of 1, 2 and 3, and the event fires on the last.
            void GattSessionOnSessionStatusChanged(GattSession sender, GattSessionStatusChangedEventArgs arg)
            {
                if (Interlocked.CompareExchange(ref initialStatusReceived, 1, 0) == 0)
                {
                    Interlocked.Exchange(ref bluetoothConnectionStatus, (int)sender.SessionStatus);
                }
                else
                {
                    if (Interlocked.CompareExchange(ref bluetoothConnectionStatus, (int)sender.SessionStatus,
                                                    bluetoothConnectionStatus)
                     != (int)sender.SessionStatus)
                    {
                        if (Interlocked.Increment(ref connectionStatusChangedCount) > 2)
                        {
                            disconnectCountReachedEvent.Set();
                        }
                    }
                }
            }

            gattSession.SessionStatusChanged += GattSessionOnSessionStatusChanged;
            try
            {
                lock (_simpleFieldsLock)
                {
                    // Set before MaintainConnection so that status-driven cache clearing during
                    // the probe is skipped.
                    _doingInitialConnectToCheckForLostBond = true;
                }

                _log.Info($"{_deviceAddressAndType}: Setting MaintainConnection to true and monitoring for disconnects for {durationToMonitorDisconnectsFor.TotalMilliseconds} ms.");
                // just before the attempt to connect...
                bluetoothConnectionStatus = (int)gattSession.SessionStatus;
                initialStatusReceived = 0;
                _log.Info($"{_deviceAddressAndType}: Setting {nameof(GattSession.MaintainConnection)} to true.");
                try
                {
                    gattSession.MaintainConnection = true;
                }
                finally
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from setting {nameof(GattSession.MaintainConnection)} to true.");
                }
                
                // let enough time elapse for the encryption to take effect
                // Or for there to be multiple disconnect/reconnect events due to slow re-encryption
                hearingDeviceDiscoveryServiceEnumerationTask =
                    CheckIsWindowsGattDatabaseCacheCreationCompleteAsync(
                        maxWaitForHearingDeviceDiscoveryServiceEnumeration,
                        ZenrovioBleUuids.AppleAuthenticationServiceUuid,
                        gattSessionDisposedEvent);

                using (CancellationTokenSource cts = new CancellationTokenSource(durationToMonitorDisconnectsFor))
                {
                    // Returns early only when three changes are counted. Otherwise the token
                    // cancels after three seconds, and the OperationCanceledException below is the
                    // normal no-verdict path.
                    await disconnectCountReachedEvent.WaitAsync(cts.Token).ConfigureAwait(false);
                    // if here, outcome is already known.
                }
            }
            catch (OperationCanceledException)
            {
                // didn't see enough failures to conclude anything, trust the polling to determine
            }
            finally
            {
                gattSession.SessionStatusChanged -= GattSessionOnSessionStatusChanged;
            }

            bool bondIsLost = false;
            // Enough flips were seen: the session is disposed and the shared event is set. Setting
            // the event lets the cache check finish early through its session-closed branch.
            if (disconnectCountReachedEvent.IsSet)
            {
                SetMaintainConnectionToFalseAndDisposeSession(gattSession);
                gattSession = null;
                gattSessionDisposedEvent.Set();
                bondIsLost = true;
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Lets us figure out how often the checks below short circuit.
            try
            {
                // Allow for the results to come in
                usabilityChecksResult = await hearingDeviceDiscoveryServiceEnumerationTask.ConfigureAwait(false);
                // An unresponsive cache takes precedence over a lost bond. Any other cache result
                // becomes DeviceIsNoLongerBonded when the flips were seen.
                if (usabilityChecksResult != BondedDeviceApiUsability.ServiceCacheUnresponsive && bondIsLost)
                {
                    usabilityChecksResult = BondedDeviceApiUsability.DeviceIsNoLongerBonded;
                }
            }
            catch (Exception ex)
            {
                // An exception from the cache check is only logged, so usabilityChecksResult keeps
                // its initial Usable value.
                _log.Error(
                    $"{_deviceAddressAndType}: Unexpected exception {ex.Message} caught while checking if Windows has cached services.",
                    ex);
            }
            finally
            {
                sw.Stop();
                _log.Info($"{_deviceAddressAndType}: {sw.ElapsedMilliseconds} ms elapsed after bond lost check for the cached service result.");
                // Any non-usable verdict releases the remaining session and sets the event. The
                // background disposal work waits on that event before it disposes the device.
                if (usabilityChecksResult != BondedDeviceApiUsability.Usable && gattSession != null)
                {
                    SetMaintainConnectionToFalseAndDisposeSession(gattSession);
                    gattSession = null;
                    gattSessionDisposedEvent.Set();
                }
            }

            return (usabilityChecksResult, gattSession);
        }

        /// <summary>
        /// Returns Usable if the cached lookup finishes first, DeviceIsNoLongerBonded if the
        /// session is torn down first, and ServiceCacheUnresponsive if the time limit passes first.
        /// In the last two cases the pending OS call still owns the device, so disposing the device
        /// is deferred until both the call and the session teardown finish.
        /// </summary>
        private async Task<BondedDeviceApiUsability> CheckIsWindowsGattDatabaseCacheCreationCompleteAsync(
            TimeSpan maxWaitForHearingDeviceDiscoveryServiceEnumeration,
            Uuid serviceUuidToCheckCacheFor,
            AsyncManualResetEvent gattSessionTornDownEvent)
        {
            // run the cache check, with a timeout (note we do Task.Run to further ensure prompt starting of the task)
            var serviceDiscoveryTask =
                Task.Run(async () =>
                {
                    try
                    {
                        _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(BluetoothLEDevice.GetGattServicesForUuidAsync)} (cached) for UUID {serviceUuidToCheckCacheFor}.");
                        return await _device.GetGattServicesForUuidAsync(serviceUuidToCheckCacheFor.ToWindowsGuid(),
                                                       BluetoothCacheMode.Cached)
                                                    .AsTask().ConfigureAwait(false);
                    }
                    finally
                    {
                        _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from calling {nameof(BluetoothLEDevice.GetGattServicesForUuidAsync)} (cached) for UUID {serviceUuidToCheckCacheFor}.");
                    }
                });
            Task finishedFirst = null;

            // Used only once the lookup has lost the race. It waits with no time limit for the
            // lookup and for the teardown event, then unhooks and disposes the device it was
            // given. Later reassignments of _device do not affect which instance it disposes.
            async Task DisposeDeviceAfterServiceDiscoveryCompletesAsync(
                Task<GattDeviceServicesResult> serviceCacheRead,
                AsyncManualResetEvent gattSessionDisposedEvent,
                BluetoothLEDevice connectionToDispose)
            {
                // Passing true means any services found are disposed rather than cached, because
                // the connection has moved on by then.
                await WaitForServiceDiscoveryCallToCompleteAsync(serviceCacheRead, true).ConfigureAwait(false);
                await gattSessionDisposedEvent.WaitAsync().ConfigureAwait(false);
                try
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Unsubscribing from {nameof(BluetoothLEDevice.ConnectionStatusChanged)}.");
                    connectionToDispose.ConnectionStatusChanged -= DeviceStatusChangedOnWindowsBleConnectionInstance;
                }
                finally
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Unsubscribing from {nameof(BluetoothLEDevice.ConnectionStatusChanged)}.");
                }

                try
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(BluetoothLEDevice.Dispose)}.");
                    connectionToDispose.Dispose();
                }
                finally
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Call returned from {nameof(BluetoothLEDevice.Dispose)}.");
                }
            }

            // The token only ends the delay and event waits. The WinRT lookup itself cannot be
            // cancelled and keeps running.
            using (var gattServiceDiscoveryToken = new CancellationTokenSource())
            {
                var serviceCacheWaitDurationTask = Task.Delay(maxWaitForHearingDeviceDiscoveryServiceEnumeration,
                                                              gattServiceDiscoveryToken.Token);
                var gattSessionClosedEvent = gattSessionTornDownEvent.WaitAsync(gattServiceDiscoveryToken.Token);
                try
                {
                    var finished = Task.WhenAny(serviceDiscoveryTask, gattSessionClosedEvent, serviceCacheWaitDurationTask)
                                       .ConfigureAwait(false);
                    finishedFirst = await finished;
                }
                catch (OperationCanceledException)
                {
                    // expected
                }
                finally
                {
                    // stop any pending waits for either of these tasks
                    gattServiceDiscoveryToken.Cancel();
                }

                // The lookup won: its services are wrapped and cached before Usable is returned.
                if (finishedFirst == serviceDiscoveryTask)
                {
                    await WaitForServiceDiscoveryCallToCompleteAsync(serviceDiscoveryTask, false).ConfigureAwait(false);
                    return BondedDeviceApiUsability.Usable;
                }

                lock (_simpleFieldsLock)
                {
                    // From here the lookup has not returned. Cleanup must leave _device alone so
                    // the hand-off below can dispose it once the OS call finishes.
                    _avoidCallingIntoDeviceApiDuringCleanup =
                        true; // so we don't call DeleteBondOnDisconnectAsync inside dispose
                }

                _log.Warn(
                    $"{_deviceAddressAndType}: Service discovery didn't complete after {maxWaitForHearingDeviceDiscoveryServiceEnumeration.TotalSeconds} seconds.");
                // Captures the current _device. From this point the returned work owns disposing
                // that instance.
                var serviceDiscoveryTaskWithFinalCleanup =
                    DisposeDeviceAfterServiceDiscoveryCompletesAsync(serviceDiscoveryTask, gattSessionTornDownEvent, _device);
                // If the ledger rejects the work, it is awaited inline. That wait can be long,
                // because it lasts until both the lookup and the session teardown finish. The flag
                // is then cleared because the device has already been disposed.
                if (!_asyncDisposalLedger.TryTrackDisposeTask(_deviceAddressAndType,
                                                              serviceDiscoveryTaskWithFinalCleanup))
                {
                    _log.Error(
                        $"{_deviceAddressAndType}: Could not enqueue the connection object for asynchronous disposal, any waits required must be done on this thread.");
                    await serviceDiscoveryTaskWithFinalCleanup.ConfigureAwait(false);
                    lock (_simpleFieldsLock)
                    {
                        _avoidCallingIntoDeviceApiDuringCleanup = false;
                    }
                }

                if (finishedFirst == gattSessionClosedEvent)
                {
                    return BondedDeviceApiUsability.DeviceIsNoLongerBonded;
                }

                // this may be a Lamarr device that needs to be paired manually
                return BondedDeviceApiUsability.ServiceCacheUnresponsive;
            }
        }

        /// <summary>
        /// Never throws: failures and non-success statuses are logged. When run inline, it wraps
        /// each found service, keeps only the wrapper that wins TryAdd, and caches characteristics
        /// for that service. A characteristic failure inside this method is also caught and logged.
        /// </summary>
        private async Task WaitForServiceDiscoveryCallToCompleteAsync(Task<GattDeviceServicesResult> gattServiceDiscoveryTask, bool invokedFromAsyncDisposalQueue)
        {
            string logSuffix = invokedFromAsyncDisposalQueue ? ", as an async dispose queued task." : ".";
            try
            {
                var serviceDiscoveryResult = await gattServiceDiscoveryTask.ConfigureAwait(false);
                if (serviceDiscoveryResult.Status == GattCommunicationStatus.Success)
                {
                    if (invokedFromAsyncDisposalQueue)
                    {
                        _log.Info($"{_deviceAddressAndType}: The service discovery task completed successfully after its instances were added to the dispose queue.");
                        if (serviceDiscoveryResult.Services?.Count > 0)
                        {
                            foreach (var service in serviceDiscoveryResult.Services)
                            {
                                service?.Dispose();
                            }
                        }
                    }
                    else 
                    {
                        // A TryAdd loss means another wrapper for the UUID already exists, so the
                        // new one is disposed.
                        if (serviceDiscoveryResult.Services?.Count > 0)
                        {
                            foreach (var service in serviceDiscoveryResult.Services)
                            {
                                // create the service instance, because we just found it
                                WindowsGattService wService = new WindowsGattService(service, _winApiLogger, _deviceAddressAndType);
                                if (!_services.TryAdd(service.Uuid.ToUuid(), wService))
                                {
                                    wService.Dispose();
                                }
                                else
                                {
                                    await CacheCommonZenrovioCharacteristicsAndServicesAsync(wService)
                                        .ConfigureAwait(false);
                                }
                            }
                            return;
                        }
                    }
                }
                else
                {
                    _log.Info($"{DeviceAddress} returned status {serviceDiscoveryResult.Status} and protocol error {serviceDiscoveryResult.ProtocolError} discovering HDDS{logSuffix}");
                }
            }
            catch (Exception e)
            {
                _log.Error($"{DeviceAddress} caught {e.Message} attempting to discovery the HDDS service{logSuffix}", e);
            }
        }

        /// <summary>
        /// Eagerly loads every characteristic of the four listed services; other services are left
        /// for lazy lookup. On failure the service is removed from the cache, not marked null, so a
        /// later lookup discovers it again, and the exception still fails the caller.
        /// </summary>
        private async Task CacheCommonZenrovioCharacteristicsAndServicesAsync(IWindowsGattService service)
        {
            if (service.ServiceUuid == ZenrovioBleUuids.PiccoloServiceUuid
             || service.ServiceUuid == ZenrovioBleUuids.HearingDeviceDiscoveryService
             || service.ServiceUuid == ZenrovioBleUuids.ScatternetServiceUuid
             || service.ServiceUuid == ZenrovioBleUuids.DeviceInformationServiceUuid)
            {
                try
                {
                    foreach (var characteristic in await service.GetAllCharacteristicsAsync().ConfigureAwait(false))
                    {
                        // The indexer overwrites any entry already stored for the same service and
                        // characteristic pair.
                        _characteristics[(service.ServiceUuid, characteristic.CharacteristicUuid)] = characteristic;
                    }
                }
                catch (Exception e)
                {
                    _log.Error($"{DeviceAddress} caught {e.Message} attempting to discover characteristics of service {service.ServiceUuid}");
                    // remove the service and throw up to null the gatt session
                    _services.TryRemove(service.ServiceUuid, out var removedService);
                    service.Dispose();
                    // we need to fail this connection attempt
                    throw;
                }
            }
        }

        /// <summary>
        /// Marks the bond for removal, then runs a full cleanup. Cleanup calls UnpairAsync(true)
        /// during device disposal unless _device is already null or the device has been handed to
        /// background disposal.
        /// </summary>
        public async Task ForceWindowsToUnpairWithDeviceAsync()
        {
            using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
            {
                _unpairOnNextDisconnect = true;
            }

            await CleanUpDisposableFieldsAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs on a WinRT callback thread for the device it is attached to. On Disconnected it
        /// wakes a pending cleanup wait, if there is one, and then blocks until the base disconnect
        /// handling finishes with a 10-second timeout.
        /// </summary>
        private void DeviceStatusChangedOnWindowsBleConnectionInstance(BluetoothLEDevice sender, object args)
        {
            // Reads _device with a null-conditional because cleanup may already have nulled it.
            // The decision below uses sender instead.
            _log.Info($"Device {DeviceAddress}'s connection status changed to {_device?.ConnectionStatus}");

            if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                // Pairs with the barriers in cleanup, so the flag set just before _device.Dispose
                // is visible here.
                Thread.MemoryBarrier();
                if (_waitForDisconnectEventFlag != 0)
                {
                    _disconnectEvent.Set();
                }

                HandleDeviceDisconnectAsync(BluetoothErrorCode.Success, TimeSpan.FromSeconds((int)ArbitraryWindowsApiTimeout.TotalSeconds / 2)).AwaitSynchronously();
            }
        }

        /// <summary>
        /// The legacy Next/Last data exchange and link reset are not offered over the Windows
        /// Bluetooth stack; the hearing aid is reached through the GATT access methods.
        /// </summary>
        public override Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> next, BLECharacteristic<byte[]> last,
                                                                 byte[] dataOut, bool expectResponse = true) => throw new NotSupportedException();

        /// <summary>
        /// This overload also throws NotSupportedException on every call.
        /// </summary>
        public override Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> characteristic, byte[] dataOut) => throw new NotSupportedException();

        /// <summary>
        /// Link reset also throws NotSupportedException on every call.
        /// </summary>
        public override Task ResetConnectionAsync() => throw new NotSupportedException();

        /// <summary>
        /// Once the instance is disposed, this returns without doing anything. Otherwise it passes
        /// the base disconnect the local-host termination code and a 10-second timeout.
        /// </summary>
        public override async Task DisconnectAsync()
        {
            lock (_simpleFieldsLock)
            {
                if (_disposedOrDisposing)
                {
                    return;
                }
            }

            await PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost, false,
                                                  TimeSpan.FromSeconds((int)ArbitraryWindowsApiTimeout.TotalSeconds / 2))
                                             .ConfigureAwait(false);
        }

        /// <summary>
        /// Requires only that the instance is not disposed, not that it is connected. Any failure
        /// disconnects and is rethrown as BLEDeviceNotConnectedException; the original message is
        /// kept and the original exception type is not.
        /// </summary>
        public override async Task<bool> DiscoverServiceAsync(Uuid uuidService)
        {
            uuidService.ThrowIfNull(nameof(uuidService));
            ThrowExceptionIfDisposed();
            
            try
            {
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    return await DiscoverServiceByUuidInternalAsync(uuidService).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Caught {ex.Message} attempting to discover service {uuidService} on {DeviceAddress}, disconnecting.", ex);
                await DisconnectAsync().ConfigureAwait(false);
                throw new BLEDeviceNotConnectedException(
                    $"Disconnected due to exception {ex.Message} when attempting to discover service {uuidService} on {DeviceAddress}");
            }
        }

        /// <summary>
        /// The caller must hold _sessionAccessLock. A cached non-null entry returns true. A null
        /// entry returns false, and so does a missing key once all services have been discovered.
        /// Otherwise it does one uncached OS lookup bounded by the 20-second timeout and caches the
        /// result.
        /// </summary>
        private async Task<bool> DiscoverServiceByUuidInternalAsync(Uuid uuidService)
        {
            // This could just eventually throw, but it's more elegant not to.
            IWindowsGattService service;
            lock (_simpleFieldsLock)
            {
                // _allServicesDiscovered is read under the same lock as the cache check, so a
                // concurrent full discovery cannot slip between them.
                if (_services.TryGetValue(uuidService, out service) || _allServicesDiscovered)
                {
                    // we have this service already
                    return service != null;
                }
            }
            _log.Debug($"Checking for service {uuidService} on {DeviceAddress}, {_device.DeviceId}");

            var serviceResult = await _device.GetGattServicesForUuidAsync(uuidService.ToWindowsGuid(), BluetoothCacheMode.Uncached)
                                        .AsTask()
                                        .WithTimeout(ArbitraryWindowsApiTimeout).ConfigureAwait(false);
            if (serviceResult.Status == GattCommunicationStatus.Success)
            {
                // SingleOrDefault throws if the device reports two services with the same UUID.
                // That exception propagates, and DiscoverServiceAsync turns it into a disconnect.
                var answer = serviceResult.Services.SingleOrDefault();
                // A Success result with no service returns false without caching a null, so the
                // next call asks the device again.
                if (answer == null)
                {
                    _log.Info($"Service {uuidService} on {DeviceAddress}, {_device.DeviceId} returned a service discovery command result of Success, but the service was null.");
                    return false;
                }
                WindowsGattService wService = new WindowsGattService(answer, _winApiLogger, _deviceAddressAndType);
                // Losing TryAdd means the key was filled meanwhile. The duplicate wrapper is
                // disposed and true is returned without checking what the existing entry holds.
                if (!_services.TryAdd(uuidService, wService))
                {
                    wService.Dispose();
                    return true;
                }

                await CacheCommonZenrovioCharacteristicsAndServicesAsync(wService).ConfigureAwait(false);
                return true;
            }

            if (serviceResult.Status == GattCommunicationStatus.ProtocolError)
            {
                _log.Debug($"Service {uuidService} on {DeviceAddress}, {_device.DeviceId} returned a service discovery command result of ProtocolError, code: {serviceResult.ProtocolError}; the service isn't supported.");
                // Needed to avoid repeat calls to this API on known-unimplemented services
                _services[uuidService] = null;
                return false;
            }

            // Other statuses, such as Unreachable or AccessDenied, return false and cache nothing,
            // so the lookup is retried next time.
            _log.Info($"{DeviceAddress}, ID {_device.DeviceId}, returned a status value {serviceResult.Status} when attempting to discover service {uuidService}");
            return false;
        }

        /// <summary>
        /// Full mode does one uncached GetGattServicesAsync and merges the results into the cache.
        /// Restricted mode looks up only the safe UUID set, one at a time. Both modes then mark
        /// discovery complete and return the UUIDs whose cache entry is non-null.
        /// </summary>
        private async Task<IReadOnlyCollection<Uuid>> DiscoverServicesInternalAsync(bool restrictServiceDiscoveryToLimitedLamarrSafeSet = false)
        {
            if (!restrictServiceDiscoveryToLimitedLamarrSafeSet)
            {
                var result = await _device
                                   .GetGattServicesAsync(BluetoothCacheMode.Uncached)
                                   .AsTask()
                                   .WithTimeout(ArbitraryWindowsApiTimeout).ConfigureAwait(false);
                _log.Debug($"Device {DeviceAddress}, ID {_device.DeviceId} returned status {result.Status}, protocol error code (if any): {result.ProtocolError} discovering all services.");
                // A non-success status throws before any cache change.
                if (result.Status != GattCommunicationStatus.Success)
                {
                    throw new BLEDeviceCommunicationException($"Device {DeviceAddress}, ID {_device.DeviceId}: {nameof(BluetoothLEDevice.GetGattServicesAsync)} returned status {result.Status}, protocol error code (if any): {result.ProtocolError} discovering all services.");
                }
                try
                {
                    foreach (GattDeviceService service in result.Services)
                    {
                        var sUuid = service.Uuid.ToUuid();
                        // An existing non-null wrapper is kept and the new OS object is disposed.
                        // A key mapped to null makes TryAdd below fail, so the null marker stays
                        // and the new wrapper is disposed.
                        if (_services.TryGetValue(sUuid, out var existingGattService) && existingGattService != null)
                        {
                            service.Dispose();
                            continue;
                        }

                        WindowsGattService wService = new WindowsGattService(service, _winApiLogger, _deviceAddressAndType);
                        if (!_services.TryAdd(sUuid, wService))
                        {
                            wService.Dispose();
                        }
                        else
                        {
                            await CacheCommonZenrovioCharacteristicsAndServicesAsync(wService)
                                .ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"Device {DeviceAddress}, ID {_device.DeviceId}: Caught {ex.Message} iterating through the results of service discovery.", ex);
                    // Disposes every service object in the result before rethrowing, and the cache
                    // entries are not rolled back.
                    foreach (GattDeviceService service in result.Services)
                    {
                        service.Dispose();
                    }

                    // leave the instance in a state where we're connected but don't know any services - the application can respond and throw it out.
                    throw;
                }
            }
            else
            {
                // A UUID that fails to resolve just stays uncached or null. Only an exception from
                // the lookup stops the loop.
                foreach (var discoverableService in _servicesWindowsCanDiscoverSafelyOnLamarrDevices)
                {
                    await DiscoverServiceByUuidInternalAsync(discoverableService).ConfigureAwait(false);
                }
            }

            lock (_simpleFieldsLock)
            {
                // Set in restricted mode too. Afterwards a service outside the safe set that was
                // never looked up is answered as absent from the cache, without asking the device.
                _allServicesDiscovered = true;
                return _services.Where(x => x.Value != null).Select(x => x.Key).AsReadOnlyCollection();
            }
        }

        /// <summary>
        /// Requires Connected. It returns the cached non-null UUIDs unless nothing has been
        /// discovered yet or a refresh is forced. A forced refresh keeps existing entries and only
        /// adds new ones. Any failure disconnects and rethrows.
        /// </summary>
        public override async Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(
            bool forceRefreshOfDiscoveredServices = false)
        {
            ThrowExceptionIfNotConnectedOrDisposed();

            try
            {
                bool restrictServiceDiscoveryToLimitedLamarrSafeSet;
                bool alreadyDiscoveredAllServices;
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    restrictServiceDiscoveryToLimitedLamarrSafeSet = false;
                    alreadyDiscoveredAllServices = false;
                    // Lock order here is the session lock first, then _simpleFieldsLock.
                    // DiscoverServiceByUuidInternalAsync nests them the same way.
                    lock (_simpleFieldsLock)
                    {
                        alreadyDiscoveredAllServices = _allServicesDiscovered;
                        restrictServiceDiscoveryToLimitedLamarrSafeSet = _restrictDeviceToDiscoveringLimitedServices;
                    }

                    if (alreadyDiscoveredAllServices && !forceRefreshOfDiscoveredServices)
                    {
                        return _services.Where(x => x.Value != null).Select(x => x.Key).ToList();
                    }

                    return await DiscoverServicesInternalAsync(restrictServiceDiscoveryToLimitedLamarrSafeSet).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Caught {ex.Message} attempting to discover all services on {DeviceAddress}, disconnecting.", ex);
                await DisconnectAsync().ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Refuses restricted devices before any pairing call. It pairs only when Windows reports
        /// CanPair and the device is not yet paired. It uses ConfirmOnly with encryption protection
        /// and accepts the request in the handler. After a Paired result it also waits up to 20
        /// seconds for that handler to have run.
        /// </summary>
        public override async Task EncryptAsync()
        {
            lock (_simpleFieldsLock)
            {
                if (_restrictDeviceToDiscoveringLimitedServices)
                {
                    throw new InvalidOperationException(
                        $"{_deviceAddressAndType}: Cannot pair/bond with pre-Afton aid on Windows Blueooth due to a firmware bug reading a MFi Certificate Part B characteristic that Windows then triggers.");
                }
            }

            AsyncManualResetEvent pairingRequestedEvent = new AsyncManualResetEvent();

            void OnPairingOnPairingRequested(DeviceInformationCustomPairing sender,
                                             DevicePairingRequestedEventArgs args)
            {
                // Accept with no PIN matches the ConfirmOnly pairing kind requested below.
                args.Accept();
                pairingRequestedEvent.Set();
            }

            try
            {
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    ThrowExceptionIfNotConnectedOrDisposed();
                    _pairingInformation = _device.DeviceInformation.Pairing;
                    var isAlreadyPaired = _pairingInformation.IsPaired;
                    _log.Info($"{_deviceAddressAndType}: Already paired: {isAlreadyPaired}, can pair: {_pairingInformation.CanPair}, protection level: {_pairingInformation.ProtectionLevel}");
                    if (_pairingInformation.CanPair && !isAlreadyPaired)
                    {
                        _pairingInformation.Custom.PairingRequested += OnPairingOnPairingRequested;
                        try
                        {
                            _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(DeviceInformationCustomPairing.PairAsync)}");
                            var result = await _pairingInformation
                                               .Custom
                                               .PairAsync(DevicePairingKinds.ConfirmOnly,
                                                          DevicePairingProtectionLevel.Encryption)
                                               .AsTask()
                                               .WithTimeout(ArbitraryWindowsApiTimeout).ConfigureAwait(false);
                            _log.Info($"{_deviceAddressAndType}: Pairing result: {result.Status}");
                            if (result.Status == DevicePairingResultStatus.Paired)
                            {
                                await pairingRequestedEvent.WaitAsync().WithTimeout(ArbitraryWindowsApiTimeout)
                                    .ConfigureAwait(false);
                                // Only _isPaired changes. IsEncrypted and BondExists keep their
                                // construction-time values.
                                _isPaired = true;
                            }
                        }
                        finally
                        {
                            _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from calling {nameof(DeviceInformationCustomPairing.PairAsync)}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a timeout or a pairing attempt refused by the firmware
                // check above, disconnects the instance before rethrowing.
                _log.Error($"{_deviceAddressAndType}: Caught an exception {e.Message} attempting to pair. The instance needs to be disposed.", e);
                await DisconnectAsync().ConfigureAwait(false);
                throw;
            }
            finally
            {
                _pairingInformation.Custom.PairingRequested -= OnPairingOnPairingRequested;
            }
        }

        /// <summary>
        /// Takes both the connect/disconnect lock and the session lock. It throws if the device was
        /// handed to background disposal. If not connected it unpairs now, suppressing unpair
        /// exceptions. If connected it defers the unpair to the next cleanup.
        /// </summary>
        public override async Task DeleteBondOnDisconnectAsync()
        {
            using (await AcquireConnectDisconnectLockForBriefStateModificationAsync().ConfigureAwait(false))
            using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
            {
                lock (_simpleFieldsLock)
                {
                    if (_avoidCallingIntoDeviceApiDuringCleanup)
                    {
                        _log.Error($"{_deviceAddressAndType}: The application called {nameof(DeleteBondOnDisconnectAsync)} when the connection object has been dispatched for async disposal.");
                        throw new InvalidOperationException($"{_deviceAddressAndType}: The application called {nameof(DeleteBondOnDisconnectAsync)} when the connection object has been dispatched for async disposal.");
                    }
                }

                if (ConnectionState != ConnectionState.Connected)
                {
                    await UnpairAsync(true).ConfigureAwait(false);
                }
                else
                {
                    _unpairOnNextDisconnect = true;
                }
            }
        }

        /// <summary>
        /// Requires Connected. A missing service or characteristic returns null; an exception
        /// disconnects and rethrows.
        /// </summary>
        public override async Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid,
            Uuid serviceUuid)
        {
            ThrowExceptionIfNotConnectedOrDisposed();
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            try
            {
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    return await GetCharacteristicPropertiesInternalAsync(characteristicUuid, serviceUuid)
                               .ConfigureAwait(false);
                }
            }
            catch (Exception caughtException)
            {
                _log.Error($"Caught {caughtException.Message} attempting to discover the characteristic {characteristicUuid} on service {serviceUuid} with device {DeviceAddress}; is Lamarr device: {_restrictDeviceToDiscoveringLimitedServices}");
                await DisconnectAsync().ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// The caller must hold _sessionAccessLock. Order of lookup: characteristic cache, then
        /// service cache (null means absent), then the discovered-all flag, then a per-UUID service
        /// discovery, then a characteristic lookup on the service. Only found characteristics are
        /// cached, so a missing one is asked for again on every call.
        /// </summary>
        private async Task<CharacteristicProperties?> GetCharacteristicPropertiesInternalAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            if (_characteristics.TryGetValue((serviceUuid, characteristicUuid), out var characteristic))
            {
                // A cached null characteristic entry, which the lookup below never writes, would
                // yield null through the null-conditional.
                return characteristic?.CharacteristicProperties;
            }

            if (_services.TryGetValue(serviceUuid, out var service))
            {
                if (service == null)
                {
                    return null;
                }
            }
            else
            {
                lock (_simpleFieldsLock)
                {
                    if (_allServicesDiscovered)
                    {
                        // we found all services and didn't need this one...
                        return null;
                    }
                }

                // otherwise, kick off the service discovery process (assume the service exists)
                if (!await DiscoverServiceByUuidInternalAsync(serviceUuid).ConfigureAwait(false)
                 || !_services.TryGetValue(serviceUuid, out service) || service == null)
                {
                    return null;
                }
            }

            characteristic = await service.GetCharacteristicByUuidAsync(characteristicUuid).ConfigureAwait(false);
            if (characteristic != null)
            {
                _characteristics[(serviceUuid, characteristicUuid)] = characteristic;
            }

            return characteristic?.CharacteristicProperties;
        }

        public override Task<int> GetConnectionStrengthAsync()
        {
            // The same value is returned on every call; nothing is read from Windows.
            return Task.FromResult(-45);
        }

        public override IBleConnectionParameters GetCurrentConnectionParameters()
        {
            // The Windows API doesn't give any direct interface to discover this.
            return _connectionSettings;
        }

        /// <summary>
        /// Goes through the public path, so it throws when not connected and disconnects on lookup
        /// errors.
        /// </summary>
        public override async Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid uuidOfCharacteristic,
                                                                                 Uuid uuidOfService)
        {
            var properties =
                await GetCharacteristicPropertiesAsync(uuidOfCharacteristic, uuidOfService).ConfigureAwait(false);
            return properties != null;
        }

        /// <summary>
        /// Unlike the public variant, this checks neither the connection state nor the disposed
        /// flag. It passes service then characteristic to the lookup, which takes them in that
        /// order.
        /// </summary>
        private async Task<bool> IsCharacteristicAvailableOnServiceInternalAsync(Uuid uuidOfCharacteristic, Uuid uuidOfService)
        {
            return await TryGetCharacteristicOnServiceByUuidOnlyInternalAsync(uuidOfService, uuidOfCharacteristic).ConfigureAwait(false) != null;
        }

        /// <summary>
        /// The caller must hold _sessionAccessLock. It returns a cached characteristic, or null for
        /// an unknown or absent service, or a characteristic found on the service and cached.
        /// Unlike GetCharacteristicPropertiesInternalAsync, it does not consult
        /// _allServicesDiscovered.
        /// </summary>
        private async Task<IWindowsGattCharacteristic> TryGetCharacteristicOnServiceByUuidOnlyInternalAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            if (_characteristics.TryGetValue((serviceUuid, characteristicUuid), out var characteristic))
            {
                return characteristic;
            }

            if (!_services.TryGetValue(serviceUuid, out var service))
            {
                if (!await DiscoverServiceByUuidInternalAsync(serviceUuid).ConfigureAwait(false))
                {
                    // A failed discovery is recorded as null, so later calls for this service skip
                    // the device.
                    _services[serviceUuid] = null;
                    return null;
                }

                service = _services[serviceUuid];
            }

            if (service == null)
            {
                return null;
            }

            // short-circuit around scanning through known services for this characteristic (if discovered, it'll already be keyed in characteristics dictionary)
            if (!service.AllCharacteristicsDiscovered)
            {
                // this'll cache it
                characteristic = await service.GetCharacteristicByUuidAsync(characteristicUuid).ConfigureAwait(false);
                if (characteristic != null)
                {
                    // The assignment expression stores the characteristic in the cache and returns
                    // the same instance.
                    return _characteristics[(serviceUuid, characteristicUuid)] = characteristic;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks only the disposed flag, not the connection state. Security exceptions propagate
        /// with the connection left up. Other exceptions disconnect before rethrowing. A
        /// characteristic that cannot be found throws a communication exception without
        /// disconnecting.
        /// </summary>
        public override async Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            ThrowExceptionIfDisposed();
            IWindowsGattCharacteristic characteristic = null;
            try
            {
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    characteristic = await TryGetCharacteristicOnServiceByUuidOnlyInternalAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
                    if (characteristic != null)
                    {
                        return await characteristic.ReadAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (BleAttributeSecurityException)
            {
                throw;
            }
            catch (Exception caughtException)
            {
                _log.Error($"Caught {caughtException.Message} attempting to read from the characteristic {characteristicUuid} on service {serviceUuid} with device {DeviceAddress}; is Lamarr device: {_restrictDeviceToDiscoveringLimitedServices}");
                await DisconnectAsync().ConfigureAwait(false);
                throw;
            }

            throw new BLEDeviceCommunicationException($"Characteristic {characteristicUuid} is not available on service {serviceUuid} on device {DeviceAddress}");
        }

        /// <summary>
        /// The connectionSettings argument is not read. On Windows 11 with the newer API present it
        /// always requests throughput-optimized parameters; otherwise it returns quietly.
        /// </summary>
        [SupportedOSPlatform("windows10.0.22000.0")]
        public override async Task UpdateConnectionParametersAsync(IBleConnectionParameters connectionSettings)
        {
            ThrowExceptionIfDisposed();
            if (!_windowsOperatingSystemVersion.GetIsWindows11() || !_apiRecentEnoughForConnectionUpdateRequests.Value)
            {
                _log.Debug($"{_deviceAddressAndType}: The OS version is too old or the minimum Windows API requirements to change connection parameters are not met.");
                return;
            }

            await RequestThroughputConnectionParametersOnWindows11OrHigherAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// NoInlining keeps this body, which names types from the newer API contract, from being
        /// compiled into UpdateConnectionParametersAsync.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SupportedOSPlatform("windows10.0.22000.0")]
        private async Task RequestThroughputConnectionParametersOnWindows11OrHigherAsync()
        {
            try
            {
                // Attempt to change to throughput-oriented connection parameters
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        // RunContinuationsAsynchronously stops TrySetResult, called from the WinRT
                        // event thread, from running the awaiting code inline on that thread.
                        TaskCompletionSource<bool> updateRequestComplete =
                            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                        void OnConnectionParametersChanged(BluetoothLEDevice sender, object args)
                        {
                            updateRequestComplete.TrySetResult(true);
                        }

                        _device.ConnectionParametersChanged += OnConnectionParametersChanged;
                        try
                        {
                            // Races the request, plus its wait for the ConnectionParametersChanged
                            // event, against the 20-second delay. The winner is not inspected; the
                            // completion source below decides the outcome.
                            await Task.WhenAny(Task.Run(async () =>
                            {
                                _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(_device.RequestPreferredConnectionParameters)}");
                                var parameterUpdateRequest = _device.RequestPreferredConnectionParameters(
                                    BluetoothLEPreferredConnectionParameters.ThroughputOptimized);
                                try
                                {
                                    _winApiLogger.Debug($"{_deviceAddressAndType}: Returned from {nameof(_device.RequestPreferredConnectionParameters)}, status: {parameterUpdateRequest.Status}");
                                    if (parameterUpdateRequest.Status
                                     != BluetoothLEPreferredConnectionParametersRequestStatus.Success)
                                    {
                                        _log.Warn($"{_deviceAddressAndType}: RequestPreferredConnectionParameters returned a status of {parameterUpdateRequest.Status}.");
                                        throw new BLEDeviceCommunicationException($"{_deviceAddressAndType}: RequestPreferredConnectionParameters returned a status of {parameterUpdateRequest.Status}.");
                                    }

                                    await updateRequestComplete.Task.ConfigureAwait(false);
                                }
                                finally
                                {
                                    // The request object is disposed whether the status check
                                    // passes or throws.
                                    parameterUpdateRequest?.Dispose();
                                }
                            }), Task.Delay(ArbitraryWindowsApiTimeout, cts.Token)).ConfigureAwait(false);
                            cts.Cancel();
                            // If the event has not fired by the time WhenAny returns, including
                            // when the request task faulted on a bad status, this marks the source
                            // failed. The await below then throws the timeout exception.
                            updateRequestComplete.TrySetException(new BLEDeviceCommunicationException(
                                                                      $"{_deviceAddressAndType}: RequestPreferredConnectionParameters timed out after {ArbitraryWindowsApiTimeout.TotalSeconds} seconds."));
                            await updateRequestComplete.Task.ConfigureAwait(false);
                        }
                        finally
                        {
                            // Unsubscribed in finally so a later parameter change cannot complete
                            // a source that has already finished.
                            _device.ConnectionParametersChanged -= OnConnectionParametersChanged;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure path here, timeout included, disconnects before rethrowing.
                _log.Error(ex.Message ?? "", ex);
                await DisconnectAsync().ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Same checks and error handling as the read path. The negation of writeWithResponse is
        /// passed as WriteAsync's second argument, so the default false passes true.
        /// </summary>
        public override async Task WriteToCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, byte[] data,
                                                              bool writeWithResponse = false)
        {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            ThrowExceptionIfDisposed();
            IWindowsGattCharacteristic characteristic = null;
            try
            {
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    characteristic = await TryGetCharacteristicOnServiceByUuidOnlyInternalAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
                    if (characteristic != null)
                    {
                        await characteristic.WriteAsync(data, !writeWithResponse).ConfigureAwait(false);
                        return;
                    }
                }
            }
            catch (BleAttributeSecurityException)
            {
                throw;
            }
            catch (Exception caughtException)
            {
                _log.Error($"Caught {caughtException.Message} attempting to write to the characteristic {characteristicUuid} on service {serviceUuid} with device {DeviceAddress}; is Lamarr device: {_restrictDeviceToDiscoveringLimitedServices}");
                await DisconnectAsync().ConfigureAwait(false);
                throw;
            }

            throw new BLEDeviceCommunicationException($"Characteristic {characteristicUuid} on service {serviceUuid} is not available on device {DeviceAddress}");
        }

        /// <summary>
        /// Skipped during the bonded-device probe. Otherwise it clears only the service and
        /// characteristic caches, blocking the calling thread until that finishes, and leaves the
        /// session and device in place.
        /// </summary>
        protected override void ClearCachedStateInformation()
        {
            lock (_simpleFieldsLock)
            {
                if (_doingInitialConnectToCheckForLostBond)
                {
                    return;
                }
            }

            CleanUpDisposableFields(false);
        }

        /// <summary>
        /// The connection state is checked first. A disposed instance that is also disconnected
        /// therefore throws BLEDeviceNotConnectedException, not ObjectDisposedException.
        /// </summary>
        private void ThrowExceptionIfNotConnectedOrDisposed()
        {
            lock (_simpleFieldsLock)
            {
                if (_connectionState != ConnectionState.Connected)
                {
                    throw new BLEDeviceNotConnectedException(
                        $"{_deviceAddressAndType}: Not connected, cannot perform GATT operations like writing, reading, subscribing, or enumerating services");
                }

                if (_disposedOrDisposing)
                {
                    throw new ObjectDisposedException(
                        $"{_deviceAddressAndType}: The connection on {ProgrammerId} is disposed.");
                }
            }
        }

        private void ThrowExceptionIfDisposed()
        {
            lock (_simpleFieldsLock)
            {
                if (_disposedOrDisposing)
                {
                    throw new ObjectDisposedException(
                        $"{_deviceAddressAndType}: The connection on {ProgrammerId} is disposed.");
                }
            }
        }

        /// <summary>
        /// The base disconnect path gets a full teardown: caches, session and device.
        /// </summary>
        protected override Task DisconnectBleDeviceAsync()
        {
            return CleanUpDisposableFieldsAsync(true);
        }

        /// <summary>
        /// Only stores the new state under the fields lock; no event is raised here.
        /// </summary>
        protected override void SetConnectionState(ConnectionState newState)
        {
            lock (_simpleFieldsLock)
            {
                _connectionState = newState;
            }
        }

        /// <summary>
        /// The isIndicationSubscription and subscribe arguments are not read. Every call subscribes
        /// and attaches the ValueChanged handler to the characteristic.
        /// </summary>
        protected override async Task ModifyCharacteristicSubscriptionAsync(Uuid serviceUuid, Uuid characteristicUuid, bool isIndicationSubscription, bool subscribe)
        {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            ThrowExceptionIfDisposed();

            using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
            {
                var characteristic = await TryGetCharacteristicOnServiceByUuidOnlyInternalAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
                if (characteristic == null)
                {
                    throw new BLEDeviceCommunicationException($"Characteristic {characteristicUuid} on service {serviceUuid} is not available on device {DeviceAddress}");
                }

                await characteristic.ModifySubscriptionAsync(null, true).ConfigureAwait(false);
                // Always subscribe to indications; windows puts it in 'both' subscription modes
                characteristic.ValueChanged += CharacteristicValueChanged;
            }
        }

        /// <summary>
        /// Forwards the service UUID, characteristic UUID and value bytes copied out of the buffer,
        /// with true as the last argument, to CharacteristicChanged subscribers.
        /// </summary>
        private void CharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            CharacteristicChanged?.Invoke(this, new CharacteristicChangedEventArgs(sender.Service.Uuid.ToUuid(),
                                                                                   sender.Uuid.ToUuid(),
                                                                                   args.CharacteristicValue.ToArray(),
                                                                                   true));
        }

        /// <summary>
        /// The base Dispose runs before the idempotence check. The first disposing call then tears
        /// down caches, session and device synchronously. After that it stops the watcher, waiting
        /// at most three seconds, and removes every watcher and adapter handler even if stopping
        /// fails.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                lock (_simpleFieldsLock)
                {
                    if (_disposedOrDisposing)
                    {
                        return;
                    }

                    _disposedOrDisposing = true;
                }

                CleanUpDisposableFields(true);
                
                try
                {
                    // Stop is called only when the watcher has not already stopped, because the
                    // Stopped event is what ends the wait below.
                    if (_deviceWatcher.Status != DeviceWatcherStatus.Stopped)
                    {
                        _deviceWatcher.Stop();
                        using CancellationTokenSource waitForStoppedCts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
                        // Throws on cancellation due to timeout
                        _watcherStoppedEvent.Wait(waitForStoppedCts.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // We don't really have a way to indefinitely wait for the stopped event.
                }
                catch (Exception ex)
                {
                    _log.Debug($"{_deviceAddressAndType}: Caught {ex.Message} spinning down device watcher.", ex);
                }
                finally
                {
                    UnsubscribeAllDeviceWatcherEvents();
                }
            }
        }

        /// <summary>
        /// Caches are always cleared. The session and device are released only when
        /// disposeConnection is true, and then under the session lock.
        /// </summary>
        private async Task CleanUpDisposableFieldsAsync(bool disposeConnection)
        {
            // Little bits of this will need to be extracted carefully if reconnection becomes more eloquent
            TearDownServicesAndCharacteristics();
            if (disposeConnection)
            {
                using (await _sessionAccessLock.LockAsync().ConfigureAwait(false))
                {
                    await DisposeGattSessionAndDeviceConnectionAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The caller must hold _sessionAccessLock. It clears MaintainConnection, performs any
        /// deferred unpair, and disposes the device. If the device was connected, it waits up to
        /// five seconds for Disconnected, then disposes the session and drops both references. When
        /// the device was handed to background disposal, that block is skipped: _device is only
        /// unhooked and nulled here, and the background work disposes it.
        /// </summary>
        private async Task DisposeGattSessionAndDeviceConnectionAsync()
        {
            if (_gattSession != null)
            {
                // This informs Windows to let this go so we can reconnect if necessary
                _gattSession.MaintainConnection = false;
            }

            try
            {
                if (_device != null)
                {
                    bool avoidCallingIntoDeviceApi = false;
                    lock (_simpleFieldsLock)
                    {
                        avoidCallingIntoDeviceApi = _avoidCallingIntoDeviceApiDuringCleanup;
                    }

                    if (!avoidCallingIntoDeviceApi)
                    {
                        // The event is reset and the flag armed before the status read and
                        // Dispose. That way a Disconnected callback caused by Dispose cannot be
                        // missed.
                        _disconnectEvent.Reset();
                        _waitForDisconnectEventFlag = 1;
                        Thread.MemoryBarrier();
                        // The status is read before Dispose; only a device that was connected then
                        // gets the disconnect wait.
                        bool currentlyConnected = _device.ConnectionStatus == BluetoothConnectionStatus.Connected;
                        if (_unpairOnNextDisconnect)
                        {
                            // The unpair runs before the device is disposed and suppresses its own
                            // exceptions.
                            await UnpairAsync(true).ConfigureAwait(false);
                        }

                        try
                        {
                            _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(_device.Dispose)}.");
                            _device.Dispose();
                        }
                        finally
                        {
                            _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from calling {nameof(_device.Dispose)}.");
                        }
                        
                        if (currentlyConnected)
                        {
                            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(DisconnectEventTimeoutInSeconds)))
                            {
                                try
                                {
                                    await _disconnectEvent.WaitAsync(cts.Token).ConfigureAwait(false);
                                    _log.Info("Received disconnected event");
                                }
                                catch (OperationCanceledException)
                                {
                                    _log.Info("Did not receive disconnected event");
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Disarmed in finally, so a Disconnected callback after this point no longer
                // signals the event.
                _waitForDisconnectEventFlag = 0;
                Thread.MemoryBarrier();
                if (_gattSession != null)
                {
                    try
                    {
                        _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(_gattSession.Dispose)}");
                        _gattSession.Dispose();
                    }
                    finally
                    {
                        _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from {nameof(_gattSession.Dispose)}");
                    }

                    _gattSession = null;
                }

                // Unhooks the status handler and drops the reference in every case, including when
                // Dispose above was skipped.
                if (_device != null)
                {
                    try
                    {
                        _winApiLogger.Debug($"{_deviceAddressAndType}: Unsubscribing from {nameof(BluetoothLEDevice.ConnectionStatusChanged)}.");
                        _device.ConnectionStatusChanged -= DeviceStatusChangedOnWindowsBleConnectionInstance;
                    }
                    finally
                    {
                        _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from unsubscribing from {nameof(BluetoothLEDevice.ConnectionStatusChanged)}.");
                    }

                    // Spec for this object explicitly says to avoid holding onto it, so...
                    _device = null;
                }
            }

            // Reached only when nothing in the finally block threw; the base connection state is
            // then Disconnected.
            SetConnectionState(ConnectionState.Disconnected);
        }

        /// <summary>
        /// Used for probe sessions that never became _gattSession. Dispose runs only if setting
        /// MaintainConnection does not throw.
        /// </summary>
        private void SetMaintainConnectionToFalseAndDisposeSession(GattSession session)
        {
            try
            {
                _winApiLogger.Debug($"{_deviceAddressAndType}: Setting {nameof(GattSession.MaintainConnection)} to false and then disposing it.");
                session.MaintainConnection = false;
                session.Dispose();
            }
            finally
            {
                _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from setting {nameof(GattSession.MaintainConnection)} to false and then disposing it.");
            }
        }

        /// <summary>
        /// Does nothing when _isPaired is false. With inhibitExceptions false, an unpair failure
        /// propagates to the caller. Any status other than Unpaired or AlreadyUnpaired leaves both
        /// _isPaired and _unpairOnNextDisconnect set.
        /// </summary>
        private async Task UnpairAsync(bool inhibitExceptions = false)
        {
            if (_isPaired)
            {
                _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(DeviceInformationPairing.UnpairAsync)}.");
                try
                {
                    // ReSharper disable once SuggestVarOrType_Elsewhere
                    var unpairResult = await _pairingInformation.UnpairAsync().AsTask().ConfigureAwait(false);
                    _log.Info($"{_deviceAddressAndType}: Unpair request result {unpairResult?.Status}.");
                    if (unpairResult.Status == DeviceUnpairingResultStatus.Unpaired
                     || unpairResult.Status == DeviceUnpairingResultStatus.AlreadyUnpaired)
                    {
                        _isPaired = false;
                        _unpairOnNextDisconnect = false;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"{_deviceAddressAndType}: Caught {ex.Message} while unpairing", ex.Message);
                    if (!inhibitExceptions)
                    {
                        throw;
                    }
                }
                finally
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from {nameof(DeviceInformationPairing.UnpairAsync)}");
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread until the async cleanup finishes; Dispose and
        /// ClearCachedStateInformation use it.
        /// </summary>
        private void CleanUpDisposableFields(bool disposeConnection)
        {
            CleanUpDisposableFieldsAsync(disposeConnection).AwaitSynchronously();
        }

        /// <summary>
        /// Unhooks ValueChanged from every cached characteristic, then empties both caches,
        /// disposing each non-null service wrapper. Null markers are removed too, so after a
        /// reconnect absent services are asked for again. _allServicesDiscovered is reset to false.
        /// </summary>
        private void TearDownServicesAndCharacteristics()
        {
            foreach (var characteristicPair in _characteristics)
            {
                characteristicPair.Value.ValueChanged -= CharacteristicValueChanged;
            }

            _characteristics.Clear();
            foreach (var serviceKey in _services.Keys)
            {
                if (_services.TryRemove(serviceKey, out var wService))
                {
                    wService?.Dispose();
                }
            }

            _services.Clear();
            lock (_simpleFieldsLock)
            {
                _allServicesDiscovered = false;
            }
        }

        /// <summary>
        /// Raised only from CharacteristicValueChanged, on the thread that delivers the WinRT
        /// notification.
        /// </summary>
        public override event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

        public override ConnectionState ConnectionState
        {
            get
            {
                lock (_simpleFieldsLock)
                {
                    return _connectionState;
                }
            }
        }

        /// <summary>
        /// Written only through SetConnectionState and read only under _simpleFieldsLock.
        /// </summary>
        private ConnectionState _connectionState = ConnectionState.Disconnected;
        public override bool IsEncrypted { get; }
        public override bool BondExists { get; }

        /// <summary>
        /// Takes the AsyncLock synchronously, so a caller is blocked while an async operation holds
        /// the session lock. Without a session it reports 23, the default BLE ATT MTU.
        /// </summary>
        public override int MaximumTransmissionUnit
        {
            get
            {
                using (_sessionAccessLock.Lock())
                {
                    return _gattSession?.MaxPduSize ?? 23;
                }
            }
        }

        /// <summary>
        /// Refuses while the ledger still holds this device's key, because the previous instance's
        /// disposal has not finished. It tries the stored device ID first and falls back to the
        /// address and type. It returns whether a device was obtained, with _device left null on
        /// failure.
        /// </summary>
        private async Task<bool> CreateNewDeviceAsync()
        {
            if (_asyncDisposalLedger.IsKeyPresent(_deviceAddressAndType))
            {
                _log.Error($"{_deviceAddressAndType}: Cannot use a new {nameof(BluetoothLEDevice)} for {_deviceAddressAndType} while a previous instance is being disposed.");
                throw new BLEDeviceNotConnectedException($"{_deviceAddressAndType}: Cannot connect to {_deviceAddressAndType} because a previous {nameof(BluetoothLEDevice)} instance is still being disposed.");
            }
            _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(BluetoothLEDevice.FromIdAsync)}");
            try
            {
                _device = await BluetoothLEDevice.FromIdAsync(_deviceId).AsTask().ConfigureAwait(false);
            }
            finally
            {
                _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from {nameof(BluetoothLEDevice.FromIdAsync)}");
            }

            if (_device == null)
            {
                _log.Info(
                    $"{_deviceAddressAndType}: Could not create a {nameof(BluetoothLEDevice)} from the ID {_deviceId} value. Falling back to attempting to use the last provided device address {DeviceAddress}");
                try
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Calling {nameof(BluetoothLEDevice.FromBluetoothAddressAsync)}");
                    _device = await BluetoothLEDevice
                                   .FromBluetoothAddressAsync(_deviceAddressAndType.Address.ToUInt64(),
                                                              _deviceAddressAndType.AddressType)
                                   .AsTask()
                                   .ConfigureAwait(false);
                }
                finally
                {
                    _winApiLogger.Debug($"{_deviceAddressAndType}: Control returned from {nameof(BluetoothLEDevice.FromBluetoothAddressAsync)}");
                }
            }

            return _device != null;
        }

        /// <summary>
        /// Subscribed only during the bonded-device probe and only logs; the service caches are not
        /// changed.
        /// </summary>
        private void GattServicesChangedHandler(BluetoothLEDevice sender, object args)
        {
            _log.Info(
                $"{_deviceAddressAndType}: Received the services changed indication unexpectedly from this device.");
        }
    }
}
