/*
 * Manages one BLE programmer link to a peer, from opening and powering on a peripheral manager,
 * through scanning for aid devices and creating aid connections, to teardown.
 * OpenImplementationAsync creates PeripheralManager and waits until its central state is
 * PoweredOn. Scanning, firmware queries and disposal check that state first, and
 * CloseProgrammerAsync sets the manager back to null. During a scan, live advertisements are
 * merged with peripherals that are loaded from the manager on a timer and held in
 * _loadedPeripheralsCache. That cache is shared by the scan loop and the discovery event handler
 * under _cacheLock, and connection creation reads it.
 */
using Telriria.Programmer;
using Telriria.Programmer.Core;
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Events;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec.Enums;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec
{
    /// <summary>
    /// BLE programmer connection whose aid devices are reached through a BLEPeripheralManager tied
    /// to a single peer ID, with two reader/writer locks that coordinate pairing and discovery
    /// reads.
    /// </summary>
    public class ZenvaTecProgrammerConnection : BleProgrammerConnection
    {
        /// <summary>
        /// Stays null until OpenImplementationAsync runs, and CloseProgrammerAsync sets it back to
        /// null, so callers go through IsPeripheralManagerInitializedAndPoweredOn rather than
        /// testing it directly.
        /// </summary>
        public BLEPeripheralManager PeripheralManager { get; private set; }
        /// <summary>
        /// Passed to ConnectWithPeerID when the programmer opens, and also logged there.
        /// </summary>
        public string PeerId { get; }
        /// <summary>
        /// Converted with ToTransportLayerType when OpenImplementationAsync creates the peripheral
        /// manager.
        /// </summary>
        public ZenvaTecEnvironment Environment { get; }

        /// <summary>
        /// Serializes whole scans, so only one ScanForDevicesAsync at a time clears, fills and
        /// reports _loadedPeripheralsCache.
        /// </summary>
        private readonly AsyncLock _scanLock = new();
        /// <summary>
        /// The only service UUID passed to LoadAndRetrieveConnectedPeripherals when the scan loads
        /// already connected peripherals without an address whitelist.
        /// </summary>
        private readonly static UUID _shipServiceTelririaUUID = new UUID("896c9518-d4ea-11e1-af45-58b035fea743");
        /// <summary>
        /// Minimum gap between loads of already connected peripherals in a scan. The first pass
        /// always loads, because the last-run time starts at DateTime.MinValue.
        /// </summary>
        private readonly TimeSpan _loadPeripheralsFrequency = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Keyed by device address, cleared at the start of each scan, written by both the scan
        /// loop and the discovery handler, and read when an aid connection is created to tell it
        /// the address was a loaded peripheral.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceAddress, ZenvaTecPeripheralDiscoverEvent> _loadedPeripheralsCache = new();
        /// <summary>
        /// Cache entries whose Discovered time is this old or older are dropped on the next loop
        /// pass and are no longer reported.
        /// </summary>
        private readonly TimeSpan _loadedPeripheralsCacheExpiration = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Upper bound on each wait in the scan loop, so cached entries are re-reported about twice
        /// a second. Doubled (1 s), it is also the window in which real advertisement data on a
        /// cache entry is still reused.
        /// </summary>
        private readonly TimeSpan _loadPeripheralsCacheReportFrequency = TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// Guards the read-then-write steps on _loadedPeripheralsCache that the discovery event
        /// handler and the scan loop both perform, so one cannot overwrite the other's fresher
        /// entry mid-check.
        /// </summary>
        private object _cacheLock = new();
        /// <summary>
        /// Advertisement data given to a loaded peripheral when no recent real advertisement for it
        /// is in the cache, so it can still pass the advertisement filters.
        /// </summary>
        private readonly Dictionary<string, byte[]> _fakeDeviceAdvertisements = new Dictionary<string, byte[]> { { "0xFF", [186, 0] } }; // 2-byte value to indicate Telriria A1P Paired and Bonded (see https://www.bluetooth.com/specifications/assigned-numbers/advertising-data/page-0)

        /// <summary>
        /// Handed to LogManager in the constructor and disposed during DisposeAsyncCore, inside the
        /// branch that runs when the peripheral manager is still powered on.
        /// </summary>
        private readonly LoggerFactory _loggerFactory = new(
            new List<ILoggerProvider> { new ZenvaTecLoggerProvider() }
        );

        /// <summary>
        /// ZenvaTec's main difference during a pairing operation is its
        /// required ability to do background "reads" on already paired devices
        /// without disrupting the pairing procedure.
        ///
        /// To satisfy this, we've incorporated two locks. The first is a
        /// <seealso cref="AsyncReaderWriterLock"/> where ordinary connections
        /// take a reader lock and proceed concurrently, while a pairing
        /// operation takes the writer lock and exclusively locks out other
        /// readers and writers. The second keeps the loading of already paired
        /// devices during a scan from running alongside discovery reads.
        /// </summary>
        private AsyncReaderWriterLock _pairingLock = new AsyncReaderWriterLock();

        //Only one discovery at a time on the iPad, otherwise, we hit the underlying Telriria SDK bug.
        private AsyncReaderWriterLock _readDiscoveryInfoLock = new AsyncReaderWriterLock();

        /// <summary>
        /// Constructor for ZenvaTec BLE programmer connections
        /// </summary>
        public ZenvaTecProgrammerConnection(BleTransceiverInfo info, string peerId, ZenvaTecEnvironment environment, ICategorizedLogger logger = null)
            : base(info, logger)
        {
            // peerId passes through ThrowIfNull before it is stored. Environment gets no such
            // check.
            PeerId = peerId.ThrowIfNull(nameof(peerId));
            Environment = environment;
            // Registers this instance's logger factory with the static LogManager as soon as the
            // connection is constructed, before the programmer is opened.
            LogManager.SetLogFactory(_loggerFactory, true);
        }

        /// <summary>
        /// Returns the writer lock when isPairing is true and the reader lock otherwise. Any number
        /// of ordinary callers can hold the reader side together, while a pairing caller waits for
        /// all of them and then blocks new ones. The awaited IDisposable must be disposed to
        /// release the lock.
        /// </summary>
        public AwaitableDisposable<IDisposable> PairingLockAsync(CancellationToken cancellationToken = default, bool isPairing = false)
        {
            if (isPairing)
            {
                return _pairingLock.WriterLockAsync(cancellationToken);
            }

            return _pairingLock.ReaderLockAsync(cancellationToken);
        }

        /// <summary>
        /// Callers always get the reader side, so discovery reads can overlap each other. The scan
        /// loop takes the writer side around LoadAndRetrieveConnectedPeripherals, which keeps that
        /// load from running while any discovery read holds the lock.
        /// </summary>
        public AwaitableDisposable<IDisposable> ReadDiscoveryInfoLock(CancellationToken cancellationToken = default)
        {
            return _readDiscoveryInfoLock.ReaderLockAsync(cancellationToken);
        }

        /// <summary>
        /// Fixed value, appended to ProgrammerType in the error messages raised when a duplicate
        /// connection is found.
        /// </summary>
        public override string SerialNumber => "A1P";

        /// <inheritdoc />
        public override IBleConnectionParameters DefaultBleConnectionParameters => new BleConnectionParameters(10, 3 * 1000, 0);

        public override BleDeviceDiscoverySettings DefaultBleDeviceDiscoverySettings
        {
            get
            {
                // Default scan lasts two seconds and uses NoIdentifierFiltering, which passes the
                // IRK check at the start of ScanForDevicesAsync.
                return new BleDeviceDiscoverySettings(TimeSpan.FromSeconds(2), true, false, new int?(-72), new ushort?(186), true, BleIdentifierFilterOption.NoIdentifierFiltering);
            }
        }

        public override ProgrammerType ProgrammerType => ProgrammerType.ZenvaTec;

        /// <summary>
        /// Rejects an address that already has a registered connection, then creates a
        /// ZenvaTecAidConnection flagged with whether the address is in the loaded peripherals
        /// cache. Only a connection that was not already connected is connected and added to
        /// Connections. An already connected one is returned without being registered. Any
        /// exception disposes the new instance and is rethrown.
        /// </summary>
        protected override async Task<IExtendedBleDeviceConnection> ConnectToBleDeviceByAddressImplementationAsync(
            DeviceAddress addressToConnect,
            bool isPublicDeviceAddress,
            IBleConnectionParameters connectionSettings = null)
        {
            ZenvaTecAidConnection connection = null;

            try
            {
                // First duplicate check. The TryAdd below catches a second caller that registers
                // the same address while this one awaits ConnectAsync.
                if (Connections.ContainsKey(addressToConnect))
                {
                    //Something weird happened, we have two connection instances for the same address
                    Logger.Error($"A connection instance for {addressToConnect} already exists on {ProgrammerType}{SerialNumber}. The application must dispose the existing connection instance before making a new one.");
                    throw new InvalidOperationException($"A connection instance for {addressToConnect} already exists on {ProgrammerType}{SerialNumber}. That instance must be disposed before making a new one.");
                }

                Log($"Creating new BLE aid connection for address {addressToConnect}");

                //Create an instance
                connection = new ZenvaTecAidConnection(this, addressToConnect, isPublicDeviceAddress, connectionSettings, Side.Unknown, _loadedPeripheralsCache.ContainsKey(addressToConnect));

                //If the connection is not already connected (ZenvaTecAidConnection can already be connected)
                if (!connection.IsConnected())
                {
                    //Lets CONNECt
                    Log($"Attempting to start a BLE device connection on address {addressToConnect}");
                    try
                    {
                        // Connect failures are logged with the address and rethrown, so the outer
                        // catch disposes the instance.
                        await connection.ConnectAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Log($"Exception thrown during connect call to BLE device {addressToConnect}: {e}");
                        throw;
                    }

                    //IF the connection was successful
                    //Add to the connections list
                    Log($"Adding BLE device {addressToConnect} to the connections list.");
                    // TryAdd fails only if another connection was registered for this address
                    // after the check above. This instance is then disposed by the outer catch and
                    // the existing entry is left in place.
                    if (!Connections.TryAdd(addressToConnect, connection))
                    {
                        //Something weird happened, we have two connection instances for the same address
                        Logger.Error($"The connection to {addressToConnect} already had an entry in the connection dictionary for {ProgrammerType} {SerialNumber}");
                        throw new InvalidOperationException($"The connection to {addressToConnect} already had an entry in the connection dictionary for {ProgrammerType} {SerialNumber}");
                    }
                }

                // Reached both after a fresh connect and when the instance reported itself already
                // connected.
                return connection;
            }
            catch
            {
                //Dispose the connection instance
                connection?.Dispose();

                //and rethrow
                throw;
            }
        }

        //Get the firmware version
        public override Task<Version> GetProgrammerFirmwareVersionAsync()
        {
            // The version is a constant and never read from the device, but it is only reported
            // while the manager is initialized and powered on.
            if (!IsPeripheralManagerInitializedAndPoweredOn)
            {
                throw new TransceiverNotRespondingException(Log($"Programmer is not open."));
            }

            // Built from Globals.TelririaProgrammerVersion and returned as an already completed
            // task.
            return Task.FromResult(new Version(Globals.TelririaProgrammerVersion));
        }

        internal static readonly Version ZenvaTecOpaqueBleDeviceIdentifierVersion = new Version(1, 0);

        /// <summary>
        /// Always reports that no programmer identity is available: the out value is null and the
        /// result false.
        /// </summary>
        public override bool TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity programmerBleDeviceIdentity)
        {
            programmerBleDeviceIdentity = null;
            return false;
        }

        /// <summary>
        /// Cleanup of connections, the peer link and the logger factory runs only if the manager is
        /// still powered on. The base DisposeAsyncCore runs in every case.
        /// </summary>
        protected override async ValueTask DisposeAsyncCore()
        {
            if (IsPeripheralManagerInitializedAndPoweredOn)
            {
                try
                {
                    // Takes the first key repeatedly until the dictionary is empty. If TryRemove
                    // loses that key to another remover, the loop just checks Count again.
                    while (Connections.Count > 0)
                    {
                        //Get the first connection
                        BLEAidConnection connection;
                        if (Connections.TryRemove(Connections.Keys.FirstOrDefault(), out connection))
                        {
                            //Disconnect it
                            try
                            {
                                // A failed disconnect is logged and does not stop the loop, and
                                // the finally block still disposes the connection.
                                await connection.DisconnectAsync().ConfigureAwait(false);
                            }
                            catch (Exception e)
                            {
                                Log($"Exception while disconnecting aid {connection.Address} during programmer dispose: {e}");
                            }
                            finally
                            {
                                connection.Dispose();
                            }
                        }
                    }
                }
                catch
                {
                    //Oh well.
                }
                finally
                {
                    try
                    {
                        // Runs even if draining the connections threw. It also sets
                        // PeripheralManager to null, so later readiness checks report false.
                        await CloseProgrammerAsync().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log("Exception while closing ZenvaTecProgrammer " + ex.Message);
                    }
                    finally
                    {
                        // Anything added to Connections while the drain ran is cleared here
                        // without being disconnected, and a message is logged.
                        if (Connections.Count > 0)
                        {
                            Connections.Clear();
                            Log("Connections had atleast one entry remaining after closing ZenvaTecProgrammer");
                        }

                        try
                        {
                            _loggerFactory.Dispose();
                        }
                        catch
                        {

                        }
                    }
                }
            }

            await base.DisposeAsyncCore().ConfigureAwait(false);
        }

        /// <summary>
        /// The state handler is attached before InitializeManager, so a PoweredOn update raised
        /// during initialization or peer connection is not missed. Only an initialized manager
        /// connects to the peer and waits for PoweredOn. The handler is detached in finally whether
        /// opening succeeds, fails or is cancelled.
        /// </summary>
        protected override async Task OpenImplementationAsync(CancellationToken cancellationToken)
        {
            // RunContinuationsAsynchronously keeps the awaiting open logic from running inline on
            // the thread that raises the state event.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            PeripheralManager = new BLEPeripheralManager(Environment.ToTransportLayerType());

            EventHandler taskCloseHandler = (sender, e) =>
            {
                // Every state change is logged, including states that do not complete the open.
                BLECentralState centralState = PeripheralManager.CentralState;
                this.Log($"Peripheral manager central state updated to: {centralState}");

                // Only PoweredOn completes the wait. TrySetResult lets later PoweredOn events
                // arrive without throwing.
                if (PeripheralManager.CentralState == BLECentralState.PoweredOn)
                {
                    tcs.TrySetResult(true);
                }
            };
            PeripheralManager.OnCentralStateUpdatedEvent += taskCloseHandler;

            try
            {
                Log($"({nameof(PeerId)}={PeerId})");

                await PeripheralManager.InitializeManager().ConfigureAwait(false);

                if (PeripheralManager.Initialized)
                {
                    await PeripheralManager.ConnectWithPeerID(PeerId, cancellationToken).ConfigureAwait(false);

                    // The wait for PoweredOn is bounded by ZenvaTecUtilities._defaultTimeOut and
                    // also observes the caller's cancellation token.
                    await tcs.Task.WithTimeout(cancellationToken, ZenvaTecUtilities._defaultTimeOut).ConfigureAwait(false);
                }

                Log($"Peripheral manager successfully connected ({nameof(PeerId)}={PeerId})");
            }
            catch (Exception e)
            {
                Log($"Exception received while trying to open programmer: {e}");

                throw;
            }
            finally
            {
                // Detaching here keeps later state changes from touching a completion source that
                // no caller is waiting on.
                PeripheralManager.OnCentralStateUpdatedEvent -= taskCloseHandler;
            }
        }

        /// <summary>
        /// True only when the manager exists, is initialized and reports PoweredOn. Scanning, the
        /// firmware query, disposal and closing all check it.
        /// </summary>
        internal bool IsPeripheralManagerInitializedAndPoweredOn
        {
            get
            {
                return PeripheralManager != null && PeripheralManager.Initialized && PeripheralManager.CentralState == BLECentralState.PoweredOn;
            }
        }

        /// <summary>
        /// Waits for a peripheral to reach a connected state by watching its state events. An error
        /// in an event faults the wait with ProgrammerException, Connecting events are ignored, and
        /// a connected state completes it. A peripheral that already reports IsConnected returns at
        /// once without calling Connect.
        /// </summary>
        internal async Task ConnectToBleDeviceAsync(IBLEPeripheral blePeripheral, CancellationToken cancellationToken = default)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            EventHandler<BLEPeripheralErrorEventArgs> taskCloseHandler = (sender, e) =>
            {
                if (e.Error.HasValue)
                {
                    // The error is written to the console and also carried in the exception
                    // message that faults the wait.
                    Console.WriteLine($"Error: {e.Error}, {e.InternalErrorCode}, {e.InternalErrorMessage}");
                    tcs.TrySetException(new ProgrammerException($"Generated an error while connecting to BLEPeripheral {blePeripheral.Name}: {e.Error}"));
                    return;
                }

                // Intermediate state, so the handler keeps waiting for a later event.
                if (blePeripheral.State == BLEPeripheralState.Connecting)
                {
                    return;
                }
                // if successfully connected
                if (blePeripheral.IsConnected)
                {
                    tcs.TrySetResult(true);
                }
            };
            blePeripheral.OnPeripheralStateChangedEvent += taskCloseHandler;

            try
            {
                if (blePeripheral != null)
                {
                    // if we are not connected to BLEPeripheral (not IOS or Android pairing and bonding), then await the connection
                    if (!blePeripheral.IsConnected)
                    {
                        await blePeripheral.Connect(cancellationToken).ConfigureAwait(false);

                        // This wait is bounded only by the default timeout. The cancellation token
                        // reaches Connect but not this wait.
                        await tcs.Task.WithTimeout(ZenvaTecUtilities._defaultTimeOut).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                Log($"Exception: {e}");

                throw;
            }
            finally
            {
                // Detached in every outcome, so a peripheral reused later does not keep completing
                // a finished wait.
                blePeripheral.OnPeripheralStateChangedEvent -= taskCloseHandler;
            }
        }

        /// <summary>
        /// Under _scanLock, clears the cache, returns empty if the manager is not ready, then
        /// loops. Each pass may reload already connected peripherals into the cache, drops expired
        /// entries, reports the rest, starts live scanning on the first pass, and waits up to 0.5
        /// s. The loop ends when the discovery duration has elapsed since live scanning started.
        /// Results come from the discovery session.
        /// </summary>
        protected override async Task<IReadOnlyCollection<IProgrammableDevice>> ScanForDevicesAsync(BleDeviceDiscoverySettings bleScanSettingsOverride = null, IProgress<IProgrammableDevice> deviceReporter = null, CancellationToken cancellationToken = default)
        {
            BLELogging.LogMethodCall();

            // A null override means the default settings: a two second scan with no identifier
            // filtering.
            BleDeviceDiscoverySettings bleScanSettings = bleScanSettingsOverride ?? DefaultBleDeviceDiscoverySettings;

            // Both IRK-based filter options are refused before any lock is taken or any scan
            // starts.
            if (bleScanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDevicesByIdentityResolvingKey ||
                bleScanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.FilterBlacklistedDevicesByIdentityResolvingKey)
            {
                throw new InvalidOperationException("A1P doesn't support filtering by IRK.");
            }

            using (await _scanLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                //Clear our cache
                _loadedPeripheralsCache.Clear();

                //MDK Shield Note: this is necessary to guard against an AppCenter
                //crashing during a BLE Activity.
                if (!IsPeripheralManagerInitializedAndPoweredOn)
                {
                    // Returns an empty collection instead of throwing, and the cache has already
                    // been emptied.
                    Log("The peripheral manager is not ready to discover devices.");
                    return Array.Empty<IProgrammableDevice>();
                }

                //Create a linked token for cancellation
                using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                //Open discovery session
                var (discoverySessionResults, adFilter) = GetDiscoverySessionAndAdFilter(bleScanSettings, linkedTokenSource, deviceReporter, false, true);

                //Create an event handler
                EventHandler<BLEPeripheralDiscoverEvent> deviceFoundEventHandler = (sender, args) =>
                {
                    // Runs on each live advertisement and builds the event that is reported for
                    // it.
                    ZenvaTecPeripheralDiscoverEvent peripheralDiscoverEvent;
                    IBleDeviceIdentity opaqueIdentityIfBonded = null;
                    lock (_cacheLock)
                    {
                        // The lookup and the later overwrite share one lock so the loop cannot
                        // replace the entry between them.
                        bool loadedPeripheral = _loadedPeripheralsCache.TryGetValue(args.Peripheral.UUID.ToDeviceAddress(), out ZenvaTecPeripheralDiscoverEvent existing);
                        // A device found in the cache counts as connectable even if its live
                        // advertisement says otherwise.
                        peripheralDiscoverEvent = new ZenvaTecPeripheralDiscoverEvent(args.Peripheral, args.AdvertisementData, loadedPeripheral || args.IsConnectable);
                        if (loadedPeripheral)
                        {
                            // Storing the live event refreshes the entry's advertisement data. A
                            // load within the next second reuses this data instead of the fake
                            // data.
                            _loadedPeripheralsCache[peripheralDiscoverEvent.DeviceAddress] = peripheralDiscoverEvent;
                            // Only cached (already connected) devices get an opaque identity built
                            // from their UUID. Other devices are reported with a null identity.
                            opaqueIdentityIfBonded = new BleDeviceIdentity(opaqueBleDeviceIdentifier: args.Peripheral.UUID.ToOpaqueBleDeviceIdentifier());
                        }
                    }

                    // A null reporter is passed, so devices found here are only recorded in the
                    // session results.
                    OnDeviceDiscovered(peripheralDiscoverEvent, opaqueIdentityIfBonded, bleScanSettings, adFilter, discoverySessionResults, linkedTokenSource, null);
                };

                // Stays null until live scanning starts. The finally block uses it to decide
                // whether to stop scanning, and the duration is measured from it.
                DateTime? dateDiscoveryStarted = null;

                try
                {
                    TimeSpan totalScanDuration = bleScanSettings.DiscoveryDuration;
                    DateTime lastLoadPeripheralsRun = DateTime.MinValue;
                    // A whitelist of addresses selects the RetrievePeripherals path. Any other
                    // option loads connected peripherals by service UUID.
                    bool isFilteringToPairedBondedDevicesOnly =
                        bleScanSettings.FilterByDeviceIdentifierOption == BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses;

                    do
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        try
                        {
                            // True on the first pass, because the last run starts at MinValue, and
                            // then about every 15 seconds.
                            if (DateTime.UtcNow - lastLoadPeripheralsRun >= _loadPeripheralsFrequency)
                            {
                                IEnumerable<IBLEPeripheral> peripherals;
                                if (isFilteringToPairedBondedDevicesOnly)
                                {
                                    //If we are explicitly filtering to paired/bonded devices, then we can just use the regular undocumented SDK call
                                    Log("Retrieving peripherals");
                                    // Keeps only peripherals whose UUID-derived address is in the
                                    // settings' address filter set.
                                    peripherals = PeripheralManager.RetrievePeripherals().Where(x => bleScanSettings.DeviceAddressFilterSet.Contains(x.UUID.ToDeviceAddress()));
                                }
                                else
                                {
                                    Log("Checking for previously paired and bonded devices");

                                    //For pending telriria to add own API.
                                    //Construct a list of ShipCharacteristics 
                                    //Note. must use the Telriria UUIDs. In Android, we always hit this if we are missing any item in the shipCharacteristics
                                    //In iOS, However, the list can be empty and just the service UUID, and we will still get any device which has any custom service.

                                    using (await _readDiscoveryInfoLock.WriterLockAsync(cancellationToken).ConfigureAwait(false))
                                    {
                                        // Holding the writer lock keeps this load from overlapping
                                        // any ReadDiscoveryInfoLock holder.
                                        peripherals = await PeripheralManager.LoadAndRetrieveConnectedPeripherals([_shipServiceTelririaUUID]).ConfigureAwait(false);
                                    }
                                }

                                // Each loaded peripheral is written to the cache as connectable,
                                // with either recent real advertisement data or the fake data.
                                foreach (var peripheral in peripherals)
                                {
                                    DeviceAddress deviceAddress = peripheral.UUID.ToDeviceAddress();
                                    lock (_cacheLock)
                                    {
                                        IDictionary<string, byte[]> advertisementData;
                                        if (_loadedPeripheralsCache.TryGetValue(deviceAddress, out var existing))
                                        {
                                            // Freshness window is 0.5 s × 2 = 1 s. For example, an
                                            // entry discovered at t = 0 reuses its data at a load
                                            // at t = 0.8 s, but gets the fake data at t = 1.2 s.
                                            if (DateTime.UtcNow - existing.Discovered < TimeSpan.FromMilliseconds(_loadPeripheralsCacheReportFrequency.TotalMilliseconds * 2))
                                            {
                                                //Only use our fake advertisement data if we discovered this is the last couple of reads.
                                                //This is because we need to keep the cache fresh (a device may get connected/disconnected and we need to keep track of this).
                                                //Ideally, we would not keep stale advertisement data from an old device, so we wouldn't need
                                                //to do any of this.
                                                advertisementData = existing.AdvertisementData;
                                                Log($"Updating previously paired and bonded device in cache: {deviceAddress} (re-using recent ad data)");
                                            }
                                            else
                                            {
                                                advertisementData = _fakeDeviceAdvertisements;
                                                Log($"Updating previously paired and bonded device in cache: {deviceAddress} (faking ad data)");
                                            }
                                        }
                                        else
                                        {
                                            advertisementData = _fakeDeviceAdvertisements;
                                            Log($"Adding previously paired and bonded device to cache: {deviceAddress} (faking ad data)");
                                        }

                                        // Replaces any existing entry with a new event object
                                        // marked connectable.
                                        _loadedPeripheralsCache[deviceAddress] = new(peripheral, advertisementData, true);
                                    }
                                }

                                // Set only after a load finishes without throwing. If a load
                                // throws, the next pass tries again.
                                lastLoadPeripheralsRun = DateTime.UtcNow;
                            }

                            //Remove cache entries that have expired
                            List<DeviceAddress> itemsToRemove = new();
                            // Runs on every pass, not only after a load, so each cached device is
                            // re-reported about every 0.5 s until it expires. Expired keys are
                            // collected and removed after the loop ends.
                            foreach (var existingPeripheral in _loadedPeripheralsCache)
                            {
                                if (DateTime.UtcNow - existingPeripheral.Value.Discovered >= _loadedPeripheralsCacheExpiration)
                                {
                                    Log($"Removing previously paired and bonded device from cache: {existingPeripheral.Key}");
                                    itemsToRemove.Add(existingPeripheral.Key);
                                    continue;
                                }

                                // Cached devices are always reported with an opaque identity from
                                // their UUID.
                                OnDeviceDiscovered(existingPeripheral.Value, new BleDeviceIdentity(opaqueBleDeviceIdentifier: existingPeripheral.Value.Peripheral.UUID.ToOpaqueBleDeviceIdentifier()), bleScanSettings, adFilter, discoverySessionResults, linkedTokenSource);
                            }
                            itemsToRemove.ForEach(address => _loadedPeripheralsCache.TryRemove(address, out var _));
                        }
                        catch (Exception e)
                        {
                            // Failures while loading or reporting cached devices are logged and
                            // the scan continues.
                            Log($"Exception caught while loading already paired devices: {e}");
                        }

                        //Check if the session timeout has elapsed.
                        cancellationToken.ThrowIfCancellationRequested();

                        //Note that the spec requires a "StopScan" call before we can scan if we've used the foreground scanning
                        if (dateDiscoveryStarted.HasValue == false)
                        {
                            // The handler is attached and scanning started only once, after the
                            // first cache load. The scan duration is measured from here, not from
                            // method entry.
                            PeripheralManager.OnPeripheralDiscoveredEvent += deviceFoundEventHandler;
                            await PeripheralManager.StartScanning(true).ConfigureAwait(false);
                            dateDiscoveryStarted = DateTime.UtcNow;
                        }

                        TimeSpan timeUntilTotalScanDurationElapsed = totalScanDuration - (DateTime.UtcNow - dateDiscoveryStarted.Value);
                        // Infinite scans always wait 0.5 s. Otherwise the wait is the smaller of
                        // 0.5 s and the time left. With a 2 s duration and 1.8 s elapsed, the wait
                        // is 0.2 s, and at 1.0 s elapsed it is 0.5 s.
                        TimeSpan scanWaitTimeSpan = totalScanDuration == Timeout.InfiniteTimeSpan
                            ? _loadPeripheralsCacheReportFrequency
                            : (timeUntilTotalScanDurationElapsed < _loadPeripheralsCacheReportFrequency)
                                ? timeUntilTotalScanDurationElapsed
                                : _loadPeripheralsCacheReportFrequency;

                        // Zero or negative time left skips the delay, and the loop condition then
                        // ends the scan.
                        if (scanWaitTimeSpan > TimeSpan.Zero)
                        {
                            // Cancelling either the caller's token or the linked source ends the
                            // wait early. An infinite scan ends only this way.
                            await Task.Delay(scanWaitTimeSpan, linkedTokenSource.Token).ConfigureAwait(false);
                        }
                    } while (!(dateDiscoveryStarted.HasValue && totalScanDuration != Timeout.InfiniteTimeSpan && (DateTime.UtcNow - dateDiscoveryStarted.Value) >= totalScanDuration));
                }
                catch (Exception e) //Don't let a fault in our scanning cripple the whole scan
                {
                    // Cancellation is also caught here, so a cancelled scan returns the devices
                    // gathered so far instead of throwing.
                    Log($"Exception caught while scanning for devices: {e}");
                }
                finally
                {
                    // Scanning is stopped and the handler detached only if scanning actually
                    // started.
                    if (dateDiscoveryStarted.HasValue)
                    {
                        await PeripheralManager.StopScanning().ConfigureAwait(false);
                        PeripheralManager.OnPeripheralDiscoveredEvent -= deviceFoundEventHandler;
                    }
                }

                Log($"Discovered {discoverySessionResults?.DiscoveredDevices} BLE device(s).");

                // Returns the session's discovered devices, not the loaded peripherals cache.
                return discoverySessionResults.DiscoveredDevices.Values.AsReadOnlyCollection();
            }
        }

        /// <summary>
        /// Pipeline for one discovery event. It drops the event if the scan token is cancelled,
        /// rounds the RSSI, and applies the RSSI and address filters before building an
        /// advertisement. It then asks the filter for discovery information and records it in the
        /// session results. Each rejection returns silently.
        /// </summary>
        private void OnDeviceDiscovered(ZenvaTecPeripheralDiscoverEvent discoverEvent, IBleDeviceIdentity opaqueIdentityIfBonded, BleDeviceDiscoverySettings scanSettings, IBleAdvertisementFilter adHandler, IBleDiscoverySessionResults sessionResults, CancellationTokenSource cancelScanToken, IProgress<IProgrammableDevice> deviceReporter = null)
        {
            // Rounded to the nearest integer, so -71.6 becomes -72 before the RSSI filter sees it.
            int rssi = (int)Math.Round((double)discoverEvent.Peripheral.RSSI); //The RSSI value is a Double.
            var advertisements = discoverEvent.AdvertisementData;

            if (cancelScanToken?.IsCancellationRequested == true)
            {
                return;
            }

            Log($"Discovered device with key {discoverEvent.DeviceAddress} and RSSI {rssi} (IsBonded = {opaqueIdentityIfBonded != null})");
            // The address type is Unknown, and the address filter may change the address through
            // its ref parameter before the advertisement uses it.
            BleDeviceAddress deviceAddress = new BleDeviceAddress(discoverEvent.DeviceAddress, BleDeviceAddressType.Unknown); //We don't know if the device address is public or random until we connect

            //We can now eagerly eliminate based on Rssi.
            if (!adHandler.EagerlyCheckIfSignalStrengthThresholdFilterPasses(rssi))
            {
                return;
            }

            //We can now eagerly eliminate based on device address.
            if (!adHandler.EagerlyCheckIfDeviceAddressFilterPasses(ref deviceAddress, null))
            {
                return;
            }

            // IsConnectable fills both flag arguments, so a cached device counts as connectable
            // for both.
            BleAdvertisement advertisement = new BleAdvertisement(
            ref deviceAddress,
                rssi,
                advertisements.ToDORMEREX2AdvertisementData(),
                discoverEvent.IsConnectable,
                discoverEvent.IsConnectable);

            // A null result means the advertisement failed the discovery settings, and nothing is
            // recorded.
            var discoveryInformation = adHandler.CreateDiscoveryInformationIfAdMeetsDiscoverySettings(ref advertisement, opaqueIdentityIfBonded, BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters);
            if (discoveryInformation == null)
            {
                //The ad didn't meet the discovery settings.
                //Don't bother saving them.
                return;
            }

            // Records the result under the address that was filtered and possibly changed above.
            sessionResults.ProcessDiscoveryInformation(ref deviceAddress, discoveryInformation);
        }

        /// <summary>
        /// Disposes peripherals, disconnects from the peer and waits, within the default timeout,
        /// for the peer disconnection event, but only while the manager is ready. Errors are logged
        /// and not rethrown. PeripheralManager is set to null in every outcome.
        /// </summary>
        private async Task CloseProgrammerAsync()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            EventHandler taskCloseHandler = (sender, e) =>
            {
                this.Log($"Peripheral manager successfully disconnected from peer");

                // TrySetResult lets repeated disconnection events arrive without throwing.
                tcs.TrySetResult(true);
            };
            PeripheralManager.OnPeerDisconnectionEvent += taskCloseHandler;

            try
            {
                if (PeripheralManager != null && IsPeripheralManagerInitializedAndPoweredOn)
                {
                    await PeripheralManager.DisposePeripherals().ConfigureAwait(false);
                    await PeripheralManager.DisconnectFromPeer().ConfigureAwait(false);

                    await tcs.Task.WithTimeout(ZenvaTecUtilities._defaultTimeOut).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log($"Exception : {e}");
            }
            finally
            {
                PeripheralManager.OnPeerDisconnectionEvent -= taskCloseHandler;

                // From here on IsPeripheralManagerInitializedAndPoweredOn reports false until the
                // programmer is opened again.
                PeripheralManager = null;
            }
        }
    }
}
