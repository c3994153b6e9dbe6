/*
 * Runs one BLE programmer transceiver. It opens the programmer, scans for advertising devices,
 * connects to them and manages the controller's resolving list and the stored bonding identities.
 * Scanning registers a handler on the programmer's scan event, and each report goes through a
 * chain of filters before it reaches the discovery session. Connecting looks up a stored identity
 * first. With one, the code puts that identity on the resolving list and restores the bond; if the
 * peer has lost its keys, it bonds again from scratch. `_connectionLock` guards the scan flag,
 * scan status and discovery settings, so a connect or a resolving-list change can pause a running
 * scan and resume it with the same settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using Nibelung2.CPD;
using Nibelung2.CPD.Device;
using Nibelung2.CPD.Exceptions;
using Nibelung2.Communication.Base;
using Nibelung2.Communication.Base.HCI;
using Nibelung2.Communication.Base.HCI.LeConnect;
using Nibelung2.Domain;
using Nibelung2.Domain.DataTypes;
using Nibelung2.SMP.Exceptions;
using Nito.AsyncEx;
using BaseDataType = Nibelung2.Domain.DataTypes.BaseDataType;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    /// <summary>
    /// Connection wrapper around a `NoahlinkWireless2ProgrammerSingleton`. Aid connections are kept
    /// in the inherited `Connections` dictionary, keyed by device address, and identities are kept
    /// in the inherited `IdentityStoreDictionary`.
    /// </summary>
    public class NoahlinkWireless2ProgrammerConnection : BleProgrammerConnection
    {
        /// <summary>
        /// Used only as the signal strength filter threshold of the default discovery settings; an
        /// override passed to `ScanForDevicesAsync` replaces it.
        /// </summary>
        private const int DefaultRSSIThreshold = -72;

        /// <summary>
        /// Serializes scan start and stop, resolving-list edits, connect attempts and disposal. Two
        /// of these running at once on the controller can be rejected, so every path that touches
        /// the scan state fields takes this lock first.
        /// </summary>
        private readonly AsyncLock _connectionLock = new AsyncLock();
        /// <summary>
        /// Allows one `ScanForDevicesAsync` session at a time. The session holds `_connectionLock`
        /// only while starting and stopping the scanner, so connects can run while results are
        /// awaited.
        /// </summary>
        private readonly AsyncLock _scanLock = new AsyncLock();
        /// <summary>
        /// Maps a discovered device's actual address to the `Stopwatch` timestamp of the last
        /// discovery-triggered resolving-list clear for it. It is emptied at the start of each scan
        /// session, so the 5-second per-device cooldown does not carry over between sessions.
        /// </summary>
        private readonly ConcurrentDictionary<Address, long> _resolvingListClearedForSpecificDeviceCooldown
            = new ConcurrentDictionary<Address, long>(4, 8);

        /// <summary>
        /// Optional IRK collection passed to `Programmer.OpenAsync` when the transceiver is opened.
        /// A null value is passed through unchanged.
        /// </summary>
        private readonly IIdentityResolvingKeyCollection _programmerIrkInputOverride;
        /// <summary>
        /// Status object returned by the latest `StartScanningAsync`. After a `StopScanningAsync`,
        /// awaiting its `WaitForScanAsync` makes sure the scan has really ended before the
        /// controller is reconfigured.
        /// </summary>
        private ScanStatus _currentScanStatus;
        /// <summary>
        /// Name used to look up the manufacturer-specific sections in a device's parsed advertising
        /// data.
        /// </summary>
        private const string ManufacturerAdDataTypeKey = "Manufacturer Specific Data";

        /// <summary>
        /// Set to true right after the scanner starts and to false before the final stop in
        /// `ScanForDevicesAsync`. Connects and resolving-list edits read it to decide whether they
        /// must pause and later resume the scan.
        /// </summary>
        private bool _isTransceiverScanning;

        /// <summary>
        /// Settings of the scan session in progress. When a paused scan is resumed, its passive
        /// flag and its report-once flag are read from here, with the default settings used if this
        /// is null.
        /// </summary>
        private BleDeviceDiscoverySettings _currentDiscoverySettings;

        /// <summary>
        /// `Stopwatch` timestamp of the last resolving-list clear triggered from discovery by any
        /// device. It is read with `Volatile` and updated with `CompareExchange`, so only one
        /// concurrent handler wins each 0.5-second window. It starts at zero.
        /// </summary>
        private long _lastResolvingListClearedDuringDiscoveryTickCount = 0;

        /// <summary>
        /// Get this programmer's <see cref="IBleDeviceIdentity"/>.
        /// </summary>
        private IBleDeviceIdentity _cachedProgrammerIdentity;

        /// <summary>
        /// Parameterless constructor: it sets neither `Programmer` nor the IRK override, so members
        /// that use `Programmer` have no device behind them.
        /// </summary>
        public NoahlinkWireless2ProgrammerConnection()
        {

        }

        /// <summary>
        /// Programmer device this connection drives. It is assigned only by the main constructor
        /// and released in `DisposeAsyncCore`.
        /// </summary>
        public NoahlinkWireless2ProgrammerSingleton Programmer { get; }

        /// <summary>
        /// The base constructor runs before the body, so the user-interface object receives the LED
        /// control through a null-conditional access, ahead of the `programmer` argument check.
        /// </summary>
        public NoahlinkWireless2ProgrammerConnection(BleTransceiverInfo info,
            NoahlinkWireless2ProgrammerSingleton programmer,
            ICategorizedLogger logger = null,
            IIdentityResolvingKeyCollection programmerIrkInputOverride = null) : base(info, logger,
            new NoahlinkWireless2ProgrammerUserInterface(programmer?.LedControl, logger))
        {
            Programmer = programmer.ThrowIfNull(nameof(programmer));

            _programmerIrkInputOverride = programmerIrkInputOverride;
        }

        /// <summary>
        /// By default, discovery is passive, runs for 2 seconds and stops at the first result that
        /// passes the filters. Repeat reports are allowed.
        /// </summary>
        private static BleDeviceDiscoverySettings GetDefaultNoahlinkWireless2DiscoverySettings =>

            new BleDeviceDiscoverySettings(
                discoveryDuration: TimeSpan.FromSeconds(2),
                passiveDiscovery: true,
                onlyReportUniqueDevicesOnce: false,
                signalStrengthFilterThreshold: DefaultRSSIThreshold,
                manufacturerSpecificAdvertisementDataCompanyId: 186,
                endOnFirstResult: true,
                excludePreviouslyBondedDevicesFromCompanyIdFilter: true,
                identifierFilterMode: BleIdentifierFilterOption.NoIdentifierFiltering);



        /// <summary>
        /// Builds a new settings instance on each access, so callers can change the result without
        /// affecting later defaults.
        /// </summary>
        public override BleDeviceDiscoverySettings DefaultBleDeviceDiscoverySettings
            => GetDefaultNoahlinkWireless2DiscoverySettings;

        /// <summary>
        /// Returns a new parameter object on each access, with the programmer-specific connection
        /// settings applied by the extension method.
        /// </summary>
        public override IBleConnectionParameters DefaultBleConnectionParameters => new BleConnectionParameters().GetNoahlinkWireless2FriendlyConnectionSettings();

        public override ProgrammerType ProgrammerType => ProgrammerType.NoahlinkWireless2;

        /// <summary>
        /// Creates an aid connection for one address, sets its connection parameters and connects.
        /// Only after a successful connect is it registered in `Connections`, and any exception
        /// disposes the half-built connection before rethrowing. A connection that already reports
        /// itself connected after construction is returned without being added to `Connections`.
        /// </summary>
        protected override async Task<IExtendedBleDeviceConnection> ConnectToBleDeviceByAddressImplementationAsync(
            DeviceAddress addressToConnect, bool isPublicDeviceAddress,
            IBleConnectionParameters connectionSettings = null)
        {
            NoahlinkWireless2AidConnection connection = null;
            try
            {
                // Rejects a second connection object for the same address. The caller has to
                // dispose the first one, which is expected to remove its entry.
                if (Connections.ContainsKey(addressToConnect))
                {
                    Logger.Error($"A connection instance for {addressToConnect} already exists on {ProgrammerType}"
                                         + $"{SerialNumber}. The application must dispose"
                                         + " the existing connection instance before making a new one.");
                    throw new InvalidOperationException($"A connection instance for {addressToConnect} already exists "
                                                        + $"on {ProgrammerType}{SerialNumber}. That instance must be disposed before making a new one.");
                }

                Log($"Creating new BLE aid connection for address {addressToConnect}...");

                // The constructor receives this programmer connection, and the connection is later
                // driven through the internal connect methods below.
                connection = new NoahlinkWireless2AidConnection(this, addressToConnect, isPublicDeviceAddress,
                    connectionSettings);

                // Parameters are applied before `ConnectAsync`. When the caller passes none, the
                // connection's current parameters are written back as they are.
                if (!connection.IsConnected())
                {

                    Log($"Attempting to start a BLE device connection on address {addressToConnect}");

                    await connection.UpdateConnectionParametersAsync(connectionSettings ??
                                                                     connection.GetCurrentConnectionParameters()).ConfigureAwait(false);

                    await connection.ConnectAsync().ConfigureAwait(false);

                    Log($"Adding BLE device {addressToConnect} to the connections list.");
                    // Add the connection to the connections list
                    if (!Connections.TryAdd(addressToConnect, connection))
                    {
                        // `TryAdd` fails only if another caller registered the same address
                        // between the check above and this point. Throwing here sends the new
                        // connection to the catch block, which disposes it.
                        Logger.Error(
                            $"The connection to {addressToConnect} already had an entry in the connection dictionary for {ProgrammerType} {SerialNumber}");
                        throw new InvalidOperationException(
                            $"The connection to {addressToConnect} already had an entry in the connection dictionary for {ProgrammerType} {SerialNumber}");
                    }
                }

                return connection;
            }
            catch
            {
                // Disposal on failure keeps a connection that was half opened from leaving a link
                // or handlers behind; the original exception is then rethrown unchanged.
                connection?.Dispose();
                throw;
            }
        }

        /// <inheritdoc cref="NoahlinkWireless2DeviceIdentityParser.ExtractDeviceIdentityFields"/>
        public IBleDeviceIdentity AddOrUpdateBleDeviceIdentity(DeviceIdentity deviceIdentity)
        {
            // The identity is parsed into its BLE fields and stored, replacing any entry for the
            // same identity. The parsed object is returned so callers can use it without reading
            // the store again.
            deviceIdentity.ThrowIfNull(nameof(deviceIdentity));
            var nonNullBleDeviceIdentity = NoahlinkWireless2DeviceIdentityParser.ExtractDeviceIdentityFields(deviceIdentity);
            IdentityStoreDictionary.AddOrUpdateKnownValidDeviceIdentity(nonNullBleDeviceIdentity);
            return nonNullBleDeviceIdentity;
        }

        /// <summary>
        /// The version is read synchronously from the device info and wrapped in a completed task.
        /// Any failure in that read is turned into `TransceiverNotRespondingException`, with the
        /// logged text as its message and the original as its inner exception.
        /// </summary>
        public override Task<Version> GetProgrammerFirmwareVersionAsync()
        {
            Version retValue;
            try
            {
                retValue = Programmer.DeviceInfo.FirmwareVersionNumber;
            }
            catch (Exception ex)
            {
                throw new TransceiverNotRespondingException(Log($"Caught exception: {ex}"), ex);
            }
            return Task.FromResult(retValue);
        }

        /// <summary>
        /// Returns false while the connection is closed. Otherwise it uses the identity cached at
        /// open or fetches it again, blocking until the fetch finishes; the fetched value is not
        /// cached. The result is false when the fetch yields null.
        /// </summary>
        public override bool TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity programmerBleDeviceIdentity)
        {
            programmerBleDeviceIdentity = null;

            if (!IsOpen)
            {
                return false;
            }

            programmerBleDeviceIdentity = _cachedProgrammerIdentity ?? GetProgrammerBleDeviceIdentityAsync().AwaitSynchronously();

            return programmerBleDeviceIdentity != null;
        }

        /// <summary>
        /// Builds the programmer's own identity from its local Bluetooth address and its IRK. It
        /// returns null when the address read throws `InvalidOperationException` or yields an empty
        /// string. Other exceptions from the reads propagate to the caller.
        /// </summary>
        private async Task<IBleDeviceIdentity> GetProgrammerBleDeviceIdentityAsync()
        {
            IBleDeviceIdentity programmerBleDeviceIdentity = null;
            string networkProcessorAddress = null;
            byte[] irk;
            try
            {
                // The address is converted through `AddressWithoutType` to its string form, and
                // then parsed back into a `DeviceAddress` below.
                networkProcessorAddress =
                    (string)(AddressWithoutType)await Programmer.Instance.GetLocalBluetoothAddressAsync().ConfigureAwait(false);

                irk = Programmer.GetIdentityResolvingKey();
            }
            catch (InvalidOperationException ex)
            {
                Log($"Caught {ex.Message} attempting to retrieve the local bluetooth address of the NLW2. The programmer was likely disconnected.");
                return programmerBleDeviceIdentity;
            }

            if (string.IsNullOrEmpty(networkProcessorAddress))
            {
                Log("GetLocalBluetoothAddressAsync returned a null string when requesting the local bluetooth " + $"address.");
                return programmerBleDeviceIdentity;
            }

            // The third constructor argument is left null; the identity carries only the parsed
            // address and the IRK collection.
            programmerBleDeviceIdentity =
                new BleDeviceIdentity(DeviceAddress.Parse(networkProcessorAddress),
                    new IdentityResolvingKeyCollection(irk), null);

            return programmerBleDeviceIdentity;
        }
        

        /// <summary>
        /// Drains and disconnects every aid connection, then closes and disposes the programmer.
        /// All of this is under `_connectionLock`, so no connect or scan transition can interleave.
        /// Base disposal runs whether or not the programmer was open.
        /// </summary>
        protected override async ValueTask DisposeAsyncCore()
        {
            if (Programmer.IsOpen)
            {
                // Waits for any connect, scan start or stop, or resolving-list edit in progress to
                // finish before tearing anything down.
                using (await _connectionLock.LockAsync().ConfigureAwait(false))
                {
                    try
                    {
                        // Each pass removes one entry before disconnecting it, so a connection's
                        // own disposal cannot find and remove it a second time. The loop ends once
                        // the dictionary is empty.
                        while (Connections.Count > 0)
                        {
                            if (Connections.TryRemove(Connections.Keys.FirstOrDefault(), out var connection))
                            {
                                try
                                {
                                    // Disconnect the connection, removing it first is the best you can
                                    await connection.DisconnectAsync().ConfigureAwait(false);
                                }
                                catch (Exception ex)
                                {
                                    Log($"Exception while disconnecting aid {connection.Address} during transceiver close: {ex}");
                                }
                                finally
                                {
                                    // always Dispose it
                                    connection.Dispose();
                                }
                            }
                            connection = null;
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        try
                        {
                            // The programmer is closed and disposed even when draining the
                            // connections failed. A failure here is logged, so the leftover
                            // cleanup and base disposal still run.
                            await Programmer.CloseAsync().ConfigureAwait(false);

                            Programmer.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Log($"Exception while closing programmer: {ex.Message}");
                        }

                        // Entries that are still present after the programmer closed are dropped
                        // without disconnecting them, because the device behind them is gone.
                        if (Connections.Count > 0)
                        {
                            Connections.Clear();
                            Log($"Connections had an entry remaining after closing disposal.");
                        }
                    }
                }
            }

            await base.DisposeAsyncCore().ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the programmer with the optional IRK override and clears the controller's
        /// resolving list. It then caches the programmer's own identity, which
        /// `TryResolveKnownDeviceIdentity` and the resolving-list callback need in order to build
        /// identities for devices. The cache is null if the identity could not be read.
        /// </summary>
        protected override async Task OpenImplementationAsync(CancellationToken cancellationToken = default)
        {
            await Programmer.OpenAsync(cancellationToken, _programmerIrkInputOverride).ConfigureAwait(false);


            // Try to avoid resolving list disconnects by always clearing resolving list on connect, also separately
            // clear the list between discovery scan sessions while not connected.
            await Programmer.Instance.ClearResolvingListAsync().ConfigureAwait(false);

            var nlw2Identity = await GetProgrammerBleDeviceIdentityAsync().ConfigureAwait(false);

            _cachedProgrammerIdentity = nlw2Identity;

        }

        /// <summary>
        /// Runs one discovery session. It subscribes the report handler, starts the scanner under
        /// `_connectionLock`, and waits until the linked token is cancelled by the caller, by the
        /// duration timer or through the session. It then stops the scanner and returns the devices
        /// the session collected.
        /// </summary>
        protected override async Task<IReadOnlyCollection<IProgrammableDevice>> ScanForDevicesAsync(BleDeviceDiscoverySettings bleScanSettingsOverride = null,
            IProgress<IProgrammableDevice> deviceReporter = null, CancellationToken cancellationToken = default)
        {
            BLELogging.LogMethodCall();


            // Can't do this if the programmer isn't open.
            if (!Programmer.IsOpen)
            {
                Logger.Info("The programmer connection is closed, cannot discover devices.");
                // With a closed programmer, the method returns an empty collection rather than
                // throwing.
                return Array.Empty<IProgrammableDevice>();
            }

            BleDeviceDiscoverySettings bleScanSettings =
                bleScanSettingsOverride ?? DefaultBleDeviceDiscoverySettings;

            // Linked to the caller's token, so the duration timer and the discovery session can
            // end the wait without cancelling the caller's token.
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            try
            {
                // The session gets the linked token source and the reporter, so it can end
                // discovery itself, for example after the first result when
                // `EndDiscoveryOnFirstResult` is set.
                var (discoveredDevices, adFilter) =
                    GetDiscoverySessionAndAdFilter(
                        bleScanSettings, linkedTokenSource,deviceReporter);

                // Each scan event is forwarded with this session's settings, filter, result store
                // and token source, so reports from an older session cannot reach this one's
                // results.
                AsyncEventHandler<ScannedDeviceUpdateEventArgs> onScannedDevicesUpdates =
                    (sender, args, cancelToken) => OnDeviceDiscoveredAsync(
                        args, bleScanSettings, adFilter,
                        discoveredDevices, linkedTokenSource);

                // The caller's token, not the linked one, is used here so a session waiting for
                // the lock is not cut short by its own timer.
                using (await _scanLock.LockAsync(cancellationToken).ConfigureAwait(false))
                {
                    // Use a separate synchronization mechanism to free the connection lock while we wait to handle scan results.
                    _resolvingListClearedForSpecificDeviceCooldown.Clear();

                    // Tracks whether the scanner was actually started, so the finally block stops
                    // it only in that case.
                    bool startedScanning = false;
                    var noahLinkWirelessProgrammer = Programmer.Instance;

                    try
                    {
                        // Enter the loop with it being okay for the scanner to potentially already be active.
                        // (It won't be normally).
                        noahLinkWirelessProgrammer.OnScannedDevicesUpdates += onScannedDevicesUpdates;

                        // Checked after subscribing, so an early cancellation still goes through
                        // the finally block that unsubscribes the handler.
                        cancellationToken.ThrowIfCancellationRequested();

                        var discoveryDuration = bleScanSettings.DiscoveryDuration;

                        using (await _connectionLock.LockAsync(linkedTokenSource.Token).ConfigureAwait(false))
                        {
                            // The resolving list is cleared before every scan so that entries left
                            // from earlier connections do not affect which addresses are reported.
                            await noahLinkWirelessProgrammer.ClearResolvingListAsync().ConfigureAwait(false);

                            // A negative duration sets no timer, so scanning runs until the caller
                            // or the session cancels. With the default 2 seconds, the linked token
                            // is cancelled 2 seconds after this call.
                            if (discoveryDuration >= TimeSpan.Zero)
                            {
                                linkedTokenSource.CancelAfter(discoveryDuration);
                            }

                            // invoke this directly as we are already under our own event loop.
                            var currentScanStatus = await noahLinkWirelessProgrammer.StartScanningAsync(
                                false,
                                !bleScanSettings.PassiveDiscovery,
                                Timeout.InfiniteTimeSpan).ConfigureAwait(false);

                            // These three fields are written under `_connectionLock`, so a connect
                            // or resolving-list edit that pauses the scan reads a matching status
                            // and settings.
                            _currentScanStatus = currentScanStatus;
                            _isTransceiverScanning = true;
                            _currentDiscoverySettings = bleScanSettings;
                        }

                        startedScanning = true;

                        //wait until we are cancelled or the scan ends.
                        try
                        {
                            // Waits on an infinite delay that only the linked token can end.
                            await Task.Delay(Timeout.InfiniteTimeSpan, linkedTokenSource.Token).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException)
                        {
                            // Only the caller's own cancellation propagates. A timeout or an end
                            // of session falls through, and the results collected so far are
                            // returned.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                throw;
                            }
                        }
                    }
                    catch (CPDException ex)
                    {
                        // A controller error during the scan is logged and swallowed, so the
                        // caller still gets whatever was discovered before it.
                        Log($"Caught exception while attempting to scan: {ex}");
                    }
                    finally
                    {
                        // Unsubscribing first stops new reports from being processed while the
                        // scanner shuts down.
                        noahLinkWirelessProgrammer.OnScannedDevicesUpdates -= onScannedDevicesUpdates;

                        if (startedScanning)
                        {
                            using (await _connectionLock.LockAsync().ConfigureAwait(false))
                            {
                                _isTransceiverScanning = false;

                                await noahLinkWirelessProgrammer.StopScanningAsync().ConfigureAwait(false);

                                // Waiting for the scan to end before releasing the lock keeps the
                                // next transition from reaching the controller while it is still
                                // scanning.
                                await _currentScanStatus.WaitForScanAsync(cancellationToken).ConfigureAwait(false);
                            }
                        }
                    }
                }

                Log($"Discovered {discoveredDevices.DiscoveredDevices.Count} device(s).");
                // Every device in the session's result store is returned, not only those reported
                // after a given point.
                return discoveredDevices.DiscoveredDevices.Values.AsReadOnlyCollection();
            }
            finally
            {
                // The linked source is disposed on every path, including when the caller's
                // cancellation is rethrown.
                linkedTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Callback invoked with an identity to drop. It converts the identity to the controller's
        /// type, using the programmer's identity address as the local address, then removes it from
        /// the resolving list, the whitelist and the identity store. It does nothing when the
        /// identity or its address is missing, or when the conversion fails.
        /// </summary>
        protected override Task ModifyOrClearResolvingListCallbackAsync(IBleDeviceIdentity bleDeviceIdentity)
        {
            if ((bleDeviceIdentity?.IdentityAddress).HasValue == false)
            {
                return Task.CompletedTask;
            }

            DeviceIdentity deviceIdentity = null;

            // Attempt to update the identity.
            try
            {
                // The conversion reads `_cachedProgrammerIdentity`. If that read or the conversion
                // throws, the exception is logged, and the null check below ends the call.
                deviceIdentity =
                    NoahlinkWireless2DeviceIdentityParser.CreateNlw2DeviceIdentityFromZenrovioDeviceIdentity(
                        bleDeviceIdentity,
                        _cachedProgrammerIdentity.IdentityAddress.Value, AddressType.Public);
            }
            catch (Exception ex)
            {
                Log($"Caught exception {ex} attempting to parse a DeviceIdentity from a Northwind identity for {bleDeviceIdentity.IdentityAddress}.");
            }

            if (deviceIdentity == null)
            {
                return Task.CompletedTask;
            }

            // Passes false for the full clear and true for the store removal, so only this
            // identity is taken off the controller and forgotten.
            return RemoveIdentityFromResolvingListAndOptionallyForgetIdentityAsync(false, deviceIdentity, true);
        }

        /// <summary>
        /// Pauses a running scan, then either clears the whole resolving list or removes a single
        /// identity, and can also drop that identity from the store. Errors in these steps are
        /// logged, not thrown. The scan is restarted in the finally block with the settings of the
        /// session that was paused.
        /// </summary>
        private async Task RemoveIdentityFromResolvingListAndOptionallyForgetIdentityAsync(
            bool clearEntireResolvingList, DeviceIdentity identity = null,
            bool removeFromOurManagedIdentityStore = false)
        {
            using (await _connectionLock.LockAsync().ConfigureAwait(false))
            {
                // The defaults for the resume settings are overwritten below only when a scan is
                // actually paused.
                bool pausedScanning = false;

                bool isPassiveScan = true;
                bool scanOnce = false;
                try
                {
                    Log($"Clearing entire resolving list: {clearEntireResolvingList}, " + $"or removing {identity?.Address?.ToString() ?? "{null}"} from resolving list.");

                    // Resolving-list changes are made only while the scanner is stopped, so a
                    // running scan is stopped and its end awaited first.
                    if (_isTransceiverScanning)
                    {
                        Log("Pausing scan.");
                        // Stop scanning before removal
                        await Programmer.Instance.StopScanningAsync().ConfigureAwait(false);

                        await _currentScanStatus.WaitForScanAsync().ConfigureAwait(false);

                        pausedScanning = true;

                        // The passive and report-once flags are saved before any change, so the
                        // resume reproduces the paused session's mode.
                        isPassiveScan = _currentDiscoverySettings?.PassiveDiscovery ?? DefaultBleDeviceDiscoverySettings.PassiveDiscovery;
                        scanOnce = 
                            _currentDiscoverySettings?.OnlyReportUniqueDevicesOnce 
                            ?? DefaultBleDeviceDiscoverySettings.OnlyReportUniqueDevicesOnce;
                    }

                    if (clearEntireResolvingList)
                    {
                        await Programmer.Instance.ClearResolvingListAsync().ConfigureAwait(false);

                        // Each device object the programmer still holds also has its identity
                        // cleared, and the list itself is emptied after the loop. A failure on one
                        // device is ignored, so the others are still processed.
                        foreach (var nlwDevice in Programmer.Instance.ScannedDevices)
                        {
                            try
                            {
                                nlwDevice?.SecurityManager?.ClearIdentity();
                            }
                            catch 
                            { 
                                //ignored.
                            }
                        }

                        Programmer.Instance.ScannedDevices.Clear();
                    }
                    else
                    {
                        // Removal of a single identity ignores its own errors and only logs them.
                        await SafeRemoveDeviceIdentityFromResolvingListAndWhitelistAsync(identity).ConfigureAwait(false);
                    }

                    if (removeFromOurManagedIdentityStore)
                    {
                        // The false argument is passed as it stands. The store removal runs only
                        // when an identity with an address was given, so a full clear never
                        // touches the store.
                        if (identity?.Address != null)
                        {
                            // This will also check the entire store for a row that has the IRK regardless of the address, 
                            // in case additional BR/EDR bond key addresses were added to the row. (this does occur 
                            // with our DMO silicon but the store may also contain other addresses of the same type
                            // due to older XGN rial columns in the file format.
                            IdentityStoreDictionary.RemoveDeviceIdentityFromStore(identity.Address.ToDeviceAddress(), false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log($"Caught exception while modifying or clearing resolving list: {ex}.");
                }
                finally
                {
                    // The restart sits outside the catch block, so an exception thrown while
                    // resuming the scan reaches the caller. The new status replaces the old one,
                    // so later pauses await the right scan.
                    if (pausedScanning)
                    {
                        Log("Resuming scan.");
                        var scanStatus = await Programmer.Instance.StartScanningAsync(
                            scanOnce,
                            !isPassiveScan
                        ).ConfigureAwait(false);

                        _currentScanStatus = scanStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Creates and opens the programmer device first, then wraps it in a connection and opens
        /// that. If the first step fails, only the device is disposed. If the second fails, both
        /// the connection and the device are disposed before the exception is rethrown.
        /// </summary>
        public static async Task<NoahlinkWireless2ProgrammerConnection> CreateAsync(BleTransceiverInfo transceiverInfo,
            ICategorizedLogger logger, IIdentityResolvingKeyCollection programmerIrkInputOverride = null)
        {
            transceiverInfo.ThrowIfNull(nameof(transceiverInfo));

            NoahlinkWireless2ProgrammerSingleton noahlinkWireless2Device = null;
            try
            {
                // The device instance is looked up by the transceiver's serial number.
                noahlinkWireless2Device =
                    await NoahlinkWireless2ProgrammerSingleton.CreateDeviceInstanceAsync(transceiverInfo.SerialNumber, logger)
                        .ConfigureAwait(false);

                await noahlinkWireless2Device.OpenAsync(CancellationToken.None, programmerIrkInputOverride).ConfigureAwait(false);
            }
            catch
            {
                noahlinkWireless2Device?.Dispose();
                throw;
            }

            NoahlinkWireless2ProgrammerConnection programmerConnection = null;
            try
            {
                programmerConnection = new NoahlinkWireless2ProgrammerConnection(transceiverInfo,
                    noahlinkWireless2Device, logger, programmerIrkInputOverride);

                // The connection's own open sequence runs on top of the already opened device,
                // including the resolving-list clear and the caching of the programmer identity.
                await programmerConnection.OpenAsync().ConfigureAwait(false);

                return programmerConnection;
            }
            catch (Exception ex)
            {
                // Logged through the logger argument because the connection object may not exist
                // yet.
                logger?.Error($"Caught {ex.Message} attempting to open transceiver in NoahlinkWireless2ProgrammerConnection.", ex);
                programmerConnection?.Dispose();
                noahlinkWireless2Device?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Connects an existing device object. It returns `(null, null)` without taking the lock
        /// when the device is already connected. Note the tuple order: identity first, then device,
        /// which is the reverse of `ConnectToBleDeviceByAddressAsync`.
        /// </summary>
        internal async Task<(IBleDeviceIdentity identity, IBleDevice device)> ConnectToBleDeviceAsync(IBleDevice bleDevice, IBleConnectionParameters settings,
            AsyncEventHandler<DisconnectEventArgs> disconnectEventHandler)
        {
            if (bleDevice == null)
            {
                throw new ArgumentNullException(nameof(bleDevice));
            }

            if(bleDevice.IsConnected)
            {
                // nothing to do.
                return (null, (null));
            }

            // The whole connect, including any bond recovery, runs under `_connectionLock`, so
            // scan pauses and resolving-list edits cannot interleave with it.
            using (await _connectionLock.LockAsync().ConfigureAwait(false))
            {
                return await ConnectToBleDeviceImplementationAsync(bleDevice, settings, disconnectEventHandler).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates a device object for the address and connects it under `_connectionLock`. It
        /// returns the device and its identity, with the device first in the tuple. When bond
        /// recovery produced a new device object, the original is disposed and the new one is
        /// returned.
        /// </summary>
        internal async Task<(IBleDevice device, IBleDeviceIdentity identity)> ConnectToBleDeviceByAddressAsync(Address address, IBleConnectionParameters settings,
            AsyncEventHandler<DisconnectEventArgs> disconnectEventHandler)
        {
            address.ThrowIfNull(nameof(address));

            using (await _connectionLock.LockAsync().ConfigureAwait(false))
            {
                // Set only just before the successful return, so any exception path in the finally
                // block clears and disposes the device object.
                bool returningConnectionToCaller = false;
                IBleDevice bleDevice = null;
                try
                {
                    bleDevice = Programmer.Instance.CreateBleDevice(address);

                    (IBleDeviceIdentity resolvedIdentity, IBleDevice actualBleDevice) =
                        await ConnectToBleDeviceImplementationAsync(bleDevice, settings, disconnectEventHandler)
                            .ConfigureAwait(false);

                    // The implementation returns a device only from the recovery path. On the
                    // normal path it returns null, and the object created here is the one kept.
                    if (actualBleDevice != null)
                    {
                        bleDevice.Dispose();
                        bleDevice = actualBleDevice;
                    }

                    returningConnectionToCaller = true;
                    return (bleDevice, resolvedIdentity);
                }
                finally
                {
                    if (!returningConnectionToCaller)
                    {
                        try
                        {
                            // A device that is already disposed throws `ObjectDisposedException`
                            // here; this is logged, and the dispose in the nested finally block
                            // still runs.
                            bleDevice?.SecurityManager?.ClearIdentity();
                        }
                        catch (ObjectDisposedException ex)
                        {
                            Log(FormattableString.Invariant($"Caught {ex.Message} attempting to clear identity of {bleDevice.Address}."));
                        }
                        finally
                        {
                            bleDevice?.Dispose(); //release the object, we are not returning it to the user.

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Connects one device. With a stored identity, it puts that identity on the resolving
        /// list, connects and restores the bond. If the peer lost its keys, it reconnects by
        /// address and bonds again through `ConnectAndBondToUpdateLostIdentityAsync`. Without an
        /// identity, it connects directly. Any exception disconnects and disposes `bleDevice`. A
        /// paused scan is resumed on every path.
        /// </summary>
        private async Task<(IBleDeviceIdentity resolvedIdentity, IBleDevice cachedDevice)> ConnectToBleDeviceImplementationAsync(IBleDevice bleDevice,
            IBleConnectionParameters settings, AsyncEventHandler<DisconnectEventArgs> disconnectEventHandler)
        {
            if (!Programmer.IsOpen)
            {
                throw new BLEDeviceCommunicationException(
                    Log($"Attempting connection to device {bleDevice.Address} while programmer is closed."));
            }

            // Defaults used only if no scan was paused; otherwise they are overwritten with the
            // paused session's settings.
            bool scanningPaused = false;
            bool passiveDiscovery = true;
            bool onlyReportUniqueDevicesOnce = false;
            // The device's actual over-the-air address is the key used to look up a stored
            // identity.
            var connectToAddress = bleDevice.ActualAddress.ToDeviceAddress();
            try
            {
                // Stop scanning before connect
                var resolvedDeviceIdentity =
                    TryResolveKnownDeviceIdentity(connectToAddress, bleDevice.AddressType.ToZenrovioBleDeviceAddressType());

                // Only used for the log line below. It stays null when no identity is stored.
                var nonNullBleDeviceIdentity = resolvedDeviceIdentity != null ? NoahlinkWireless2DeviceIdentityParser.ExtractDeviceIdentityFields(resolvedDeviceIdentity) : null;

                Logger.Info($"{SerialNumber}: Connecting to {connectToAddress}:{bleDevice.AddressType}, identity: {nonNullBleDeviceIdentity}");

                // The known-identity path ends in a return or a throw, so the direct connect
                // further down runs only for devices without a stored identity.
                if (resolvedDeviceIdentity != null)
                {
                    AddressWithoutType resolvedAddress = null;
                    // Kept null unless the peer's private address is read after connecting. A
                    // non-null value lets bond recovery target that address.
                    if (_isTransceiverScanning)
                    {
                        // Locking on connection prevents multiple connection transitions
                        // happening at the same time, resulting in HCI_ERR_CMD_DISALLOWED.
                        await Programmer.Instance.StopScanningAsync().ConfigureAwait(false);
                        await _currentScanStatus.WaitForScanAsync().ConfigureAwait(false);
                        scanningPaused = true;

                        passiveDiscovery = _currentDiscoverySettings?.PassiveDiscovery ?? DefaultBleDeviceDiscoverySettings.PassiveDiscovery;
                        onlyReportUniqueDevicesOnce = _currentDiscoverySettings?.OnlyReportUniqueDevicesOnce ?? DefaultBleDeviceDiscoverySettings.OnlyReportUniqueDevicesOnce;
                    }

                    // The list is cleared before adding, so only the device being connected is on
                    // the resolving list during this connect.
                    await Programmer.Instance.ClearResolvingListAsync().ConfigureAwait(false);

                    try
                    {
                        // A second failure after the retry is not caught here, and goes to the
                        // outer catch block.
                        await Programmer.Instance.AddToResolvingListAsync(resolvedDeviceIdentity).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // Retry on failure. This handles the case where a former connection was lost abruptly and the resolving list is still present but the device is no longer on the list.
                        Logger.Debug(() => $"Could not add {resolvedDeviceIdentity.Address} to the " +
                                                   $"resolving list, it might have been full. Clearing the list and trying again. Exception message: {ex.Message}");

                        await Programmer.Instance.ClearResolvingListAsync().ConfigureAwait(false);
                        await Programmer.Instance.AddToResolvingListAsync(resolvedDeviceIdentity).ConfigureAwait(false);
                    }

                    // The identity is handed to the device's security manager only if it does not
                    // already know one, so an identity set earlier is not replaced.
                    if (!bleDevice.SecurityManager.IsKnown)
                    {
                        await bleDevice.SecurityManager.ResolveDeviceIdentityAsync(resolvedDeviceIdentity, default).ConfigureAwait(false);
                    }

                    // Stays false until `RestoreBondAsync` succeeds. The finally block below uses
                    // it to undo the resolving-list entry and the security manager identity on
                    // failure.
                    var bondRecovered = false;
                    // Assigned only after the connect and the address read succeed, so an
                    // `SmpDisconnectException` thrown earlier finds it null and removes nothing
                    // from the store.
                    IBleDeviceIdentity resolvedZenrovioDeviceIdentity = null;
                    try
                    {
                        await ConnectToDeviceWithSpecifiedParametersAsync(bleDevice, settings.ConnectionInterval,
                                                                          (ushort)settings.Latency,
                                                                          (ushort)settings.SupervisionTimeout)
                            .ConfigureAwait(false);

                        // The peer's private address is read only when the device was reached by a
                        // public or public-identity address. Bond recovery uses it later if the
                        // IRK is usable.
                        if (bleDevice.AddressType == BleAddressType.PublicIdentity
                            || bleDevice.AddressType == BleAddressType.Public)
                        {
                            // We won't be able to connect via BR/EDR without the Bluetooth Classic Device Address (BD_ADDR) associated with
                            // the device (under BLE, hosts typically connect via Resolvable Private Address (RPA)s that
                            // can/will change every 15 minutes or so, and are used for BLE links only. (This is known as
                            // Bluetooth Privacy).
                            // https://learn.adafruit.com/introduction-to-bluetooth-low-energy/gap
                            //
                            // We don't really need to know this address as both ends of the link will resolve the RPA to an IRK,
                            // but if we graduate to sending a device connection hint to the ReSound app in order to help
                            // it connect via haPTIC, we will need this address.
                            var result = await bleDevice.ReadPeerResolvablePrivateAddressAsync().ConfigureAwait(false);
                            
                            resolvedAddress = result;
                        }

                        resolvedZenrovioDeviceIdentity =
                            NoahlinkWireless2DeviceIdentityParser.ExtractDeviceIdentityFields(resolvedDeviceIdentity);

                        // Restores the stored bond on the new link. A peer that no longer has its
                        // keys makes this throw the `SmpDeviceException` handled below.
                        await bleDevice.SecurityManager.RestoreBondAsync(default).ConfigureAwait(false);

                        bondRecovered = true;

                        // The caller's disconnect handler is attached only after the bond is
                        // restored, so a failed attempt never reports a disconnect to it.
                        bleDevice.OnDisconnect += disconnectEventHandler;

                        // A null device tells the caller to keep the device object it passed in.
                        return (resolvedZenrovioDeviceIdentity, null);
                    }
                    // The remote device's BD_ADDR does not match the identity address associated with their IRK on this connection attempt. This
                    // could happen if the device had bonded with us using a differing identity address from the one it is using on this connection.
                    // NOTE: This is still just speculation.
                    catch (SmpDisconnectException ex)
                    {
                        // force full connect attempt.
                        Log(FormattableString.Invariant($"Disconnect with exception {ex.Message} attempting to connect to {connectToAddress} using a ") +
                                                        "previously cached device identity or direct connect with discovered IBleDevice.");
                        // The stored identity is dropped, and the true flag is the one whose log
                        // names the `DeviceIdentityReplacedOrInvalidated` event, so the next
                        // attempt starts without it.
                        if ((resolvedZenrovioDeviceIdentity?.IdentityAddress).HasValue)
                        {
                            Log(FormattableString.Invariant($"Removing identity address {resolvedZenrovioDeviceIdentity.IdentityAddress.Value} from the bond key store and triggering the event {nameof(IBleDeviceIdentityStore.DeviceIdentityReplacedOrInvalidated)}"));
                            
                            IdentityStoreDictionary
                                .RemoveDeviceIdentityFromStore(resolvedZenrovioDeviceIdentity.IdentityAddress.Value, true);
                        }

                        throw; // let the caller retry the connection.
                    }
                    catch (SmpDeviceException ex)
                    {
                        Log(FormattableString.Invariant($"Caught {ex.Message} attempting to connect to {connectToAddress} using a previously cached device identity or direct connect with discovered IBleDevice."));

                        // Only a device that lost its side of the bond keys goes on to bond recovery.
                        if (ex.ErrorCode != HciErrorCode.PinOrKeyMissing
                            && ((int)ex.ErrorCode) != 255
                        )
                        {
                            // Every SMP error except `PinOrKeyMissing` and the raw code 255 ends
                            // the attempt: the device is disconnected and the exception rethrown.
                            // Those two codes fall through to bond recovery.
                            if (bleDevice.IsConnected)
                            {
                                await bleDevice.DisconnectAsync().ConfigureAwait(false);
                            }
                            throw;
                        }
                    }
                    finally
                    {
                        // Runs after every failure on the known-identity path, including the
                        // fall-through to recovery, so the stale identity is off the resolving
                        // list, the whitelist and the device's security manager before the next
                        // step.
                        if (!bondRecovered)
                        {
                            // Remove from resolving list since it did not work.
                            // On fail, set back to the whitelist just in case, so known values remain consistent.
                            await SafeRemoveDeviceIdentityFromResolvingListAndWhitelistAsync(resolvedDeviceIdentity)
                                .ConfigureAwait(false);

                            try
                            {
                                bleDevice.SecurityManager.ClearIdentity();
                            }
                            catch
                            {
                            }
                        }
                    }

                    Logger.Info(
                        $"Failed to connect and restore bond to {connectToAddress} using known identity.");

                    // Do bond recovery

                    // This most commonly happens for dormeRex devices that are powered on but not worn / advertising.
                    // Also rarely can happen for Noahlink in test mode that just reverted to X1 or DMO after a factory reset/erase preferences.
                    Log($"Start bond recovery: {DateTime.UtcNow}");

                    // Recovery connects with a fresh device object, so the link of the old object
                    // is released first.
                    if (bleDevice.IsConnected)
                    {
                        await bleDevice.DisconnectAsync().ConfigureAwait(false); // Make sure connection releases before recovery is attempted...
                    }

                    // True when the identity has no IRK, or when its IRK equals sixteen zero
                    // bytes; in both cases the read private address is not used.
                    var rpaIsStatic =
                        resolvedDeviceIdentity.Irk?.SequenceEqual(Enumerable.Repeat((byte)0, 16).ToArray()) ?? true;

                    AddressWithoutType addressToConnect;
                    BleAddressType addressTypeInt;

                    // Choice of target. A private address that was read, together with a usable
                    // IRK, gives a random-address connect to that address. A random device, or a
                    // public device with a static address, reuses its own address and type.
                    // Anything else has no target, and the method throws.
                    if (resolvedAddress != null && !rpaIsStatic)
                    {
                        addressToConnect = resolvedAddress;
                        addressTypeInt = BleAddressType.Random;
                    }
                    else if (bleDevice.AddressType == BleAddressType.Random
                             || (bleDevice.AddressType == BleAddressType.Public && rpaIsStatic))
                    {
                        //treat as public address, no need to convert it to big-endian.
                        addressToConnect = new AddressWithoutType(connectToAddress.GetAddressBytes());
                        // The address bytes are copied unchanged from `connectToAddress`.
                        addressTypeInt = bleDevice.AddressType;
                    }
                    else
                    {
                        PRINOZO.FCP.ProgrammerSDK.BLE.Framework.BLELogging.LogString(
                            $"Could not discover the actual resolvable private address of {bleDevice.ActualAddress}, it may not be advertising. Giving up.",
                            true);

                        throw new BLEDeviceCommunicationException($"{bleDevice.ActualAddress} lost its side of the bond keys and isn't advertising.");
                    }

                    // The old object's handlers are removed before it is disposed, so events from
                    // it can no longer reach the caller's handlers.
                    bleDevice.ClearAllPublicHandlers();
                    bleDevice.Dispose();

                    Logger.Info($"{SerialNumber}: Connecting to {addressToConnect}:{addressTypeInt}" +
                                        $" without identity");

                    // Returns the new identity and the new device.
                    // `ConnectToBleDeviceByAddressAsync` then disposes its own object in favour of
                    // this one.
                    var (resolvedIdentity, cachedDevice) =
                        await ConnectAndBondToUpdateLostIdentityAsync(addressToConnect, addressTypeInt,
                                settings, disconnectEventHandler, resolvedDeviceIdentity)
                            .ConfigureAwait(false);

                    return (resolvedIdentity, cachedDevice);
                }

                // Connected with no previous identity.
                
                bleDevice.OnDisconnect += disconnectEventHandler;

                // Handler already attached before this connect, unlike the known-identity path. A
                // failure here goes to the outer catch block, which disconnects and disposes the
                // device.
                await ConnectToDeviceWithSpecifiedParametersAsync(bleDevice, settings.ConnectionInterval,
                        (ushort)settings.Latency, (ushort)settings.SupervisionTimeout)
                    .ConfigureAwait(false);

                // Nothing is stored for a device connected without a prior identity.
                return (null, null);
            }
            catch (Exception ex)
            {
                // A `ConnectException` is logged with its failure phase; any other exception is
                // logged with its message and inner exception. Both include the target address.
                if (ex is Nibelung2.CPD.Exceptions.ConnectException connectException)
                {
                    Log(FormattableString.Invariant($"Caught {nameof(ConnectException)}\nMessage: {connectException.Message}\nInner Exception: {connectException.InnerException}\nConnect Fail Phase: {connectException.ConnectFailPhase}\nTarget Address: {connectToAddress}\n"));
                }
                else
                {
                    Log(FormattableString.Invariant($"Caught {nameof(Exception)}\nMessage: {ex.Message}\nInner Exception: {ex.InnerException}\nTarget Address: {connectToAddress}\n"));
                }

                // Errors from this disconnect are swallowed, so the original exception is the one
                // that propagates.
                if (bleDevice?.IsConnected ?? false)
                {
                    // Disconnect
                    try
                    {
                        await bleDevice.DisconnectAsync().ConfigureAwait(false);
                    }
                    catch
                    {
                        // Squelch if already disconnected
                    }
                }

                if (bleDevice != null)
                {
                    bleDevice.Dispose();
                }

                // `bleDevice` has been disposed by this point, so callers must not reuse it after
                // an exception.
                throw;
            }
            finally
            {
                // Restarts a scan paused for the connect with the paused session's flags, on
                // success and on failure alike, and stores the new status for later pauses.
                if (scanningPaused)
                {
                    var scanStatus = await Programmer.Instance.StartScanningAsync(
                        onlyReportUniqueDevicesOnce, !passiveDiscovery).ConfigureAwait(false);

                    _currentScanStatus = scanStatus;
                }
            }
        }

        /// <summary>
        /// Connects a new device object at the chosen address, performs a fresh bonding with device
        /// privacy preferred, and stores the identity that results. On failure, it undoes the
        /// resolving-list entry, clears and disconnects the new device, removes the original
        /// identity from the store and rethrows.
        /// </summary>
        private async Task<(IBleDeviceIdentity resolvedIdentity, IBleDevice cachedDevice)>
            ConnectAndBondToUpdateLostIdentityAsync(AddressWithoutType address,
                BleAddressType typeOfAddress,
                IBleConnectionParameters connectionParameters,
                AsyncEventHandler<DisconnectEventArgs> disconnectEventHandler,
                DeviceIdentity originalIdentity)
        {
            var nlwProgrammer = Programmer.Instance;

            // The address is passed as its string form, together with the address type chosen by
            // the caller.
            var newDevice = nlwProgrammer.CreateBleDevice((string)address, typeOfAddress);

            // Attached before connecting. The catch block removes it again through
            // `ClearAllPublicHandlers`.
            newDevice.OnDisconnect += disconnectEventHandler;
            try
            {
                await ConnectToDeviceWithSpecifiedParametersAsync(newDevice, connectionParameters.ConnectionInterval, (ushort)connectionParameters.Latency,
                    (ushort)connectionParameters.SupervisionTimeout).ConfigureAwait(false);

                // It appears that if the resolvable private address can't be discovered, then
                // it was not advertised and the connection attempt fell back to the issued identity address. 
                // The scanner doesn't actually save the value of the resolvable private address in this case,
                // instead it interprets it as the static public address for reasons we don't know. Need to reverse this
                // process and treat it as a public address when connecting rather than as a resolvable random address.

                // Create a new identity from the returned identity
                var zenrovioDeviceIdentity =
                    NoahlinkWireless2DeviceIdentityParser.ExtractDeviceIdentityFields(
                        await newDevice.SecurityManager.PerformBondingAsync(LePrivacyMode.DeviceIsPreferred).ConfigureAwait(false));

                // The new identity replaces the stored one, so the next connect to this device
                // takes the known-identity path.
                IdentityStoreDictionary.AddOrUpdateKnownValidDeviceIdentity(zenrovioDeviceIdentity);

                return (zenrovioDeviceIdentity, newDevice);
            }
            catch
            {
                // The resolving-list cleanup runs only when the original identity carries an IRK.
                if (originalIdentity?.HasIrk == true)
                {
                    // Remove from resolving list since it did not work.
                    // On fail, set back to the whitelist just in case, so known values remain consistent.
                    await SafeRemoveDeviceIdentityFromResolvingListAndWhitelistAsync(originalIdentity).ConfigureAwait(false);
                }

                try
                {
                    newDevice?.SecurityManager?.ClearIdentity();
                }
                catch
                {
                }

                // Disconnect errors are swallowed so that cleanup continues and the bonding
                // exception is the one rethrown.
                if (newDevice.IsConnected)
                {
                    try
                    {
                        await newDevice.DisconnectAsync().ConfigureAwait(false);
                    }
                    catch
                    {
                        //squelch.
                    }
                }

                newDevice.ClearAllPublicHandlers();
                newDevice.Dispose();

                // The original identity is parsed again to get its identity address, and it is
                // removed with the same true flag as the disconnect branch above.
                IdentityStoreDictionary.RemoveDeviceIdentityFromStore(NoahlinkWireless2DeviceIdentityParser.ExtractDeviceIdentityFields(originalIdentity).IdentityAddress.Value, true);
                throw;
            }
        }

        /// <summary>
        /// Connects with the minimum and maximum connection interval both set to
        /// `connectionInterval`, and with resolved-address filtering. It then asks for the 2M PHY
        /// in both directions. Callers narrow latency and supervision timeout to `ushort`, so their
        /// values must fit 0 to 65535.
        /// </summary>
        private static async Task ConnectToDeviceWithSpecifiedParametersAsync(IBleDevice device,
            double connectionInterval, ushort latency,
            ushort supervisorTimeout)
        {
            await device.ConnectAsync(
                connectionInterval,
                connectionInterval,
                latency,
                true,
                supervisorTimeout,
                LeExtendedConnectFilterPolicy.NormalAndResolvedAddressFiltering,
                null,
                false,
                CancellationToken.None,
                true).ConfigureAwait(false);

            // Runs only after a successful connect; if the PHY request throws, the caller's
            // failure handling disconnects the device.
            await device.SetPhyAsync(LeAllPhys.AllHostPrefsSpecified, LeTxPhys.Le2MPhy, LeRxPhys.Le2MPhy).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes an identity from the resolving list, marks it as off the list, then removes its
        /// address from the whitelist. Errors are only logged at debug level. If the resolving-list
        /// removal throws, the flag and the whitelist removal are skipped.
        /// </summary>
        private async Task SafeRemoveDeviceIdentityFromResolvingListAndWhitelistAsync(DeviceIdentity deviceIdentity)
        {
            try
            {
                await Programmer.Instance.RemoveFromResolvingListAsync(deviceIdentity).ConfigureAwait(false);
                deviceIdentity.IsOnResolvingList = false;

                await Programmer.Instance.RemoveFromWhitelistAsync(deviceIdentity.Address).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Debug(
                    () => $"Caught {ex.Message} attempting to remove {deviceIdentity.Address}"
                          + $" from the resolving list and whitelist.");
            }
        }

        /// <summary>
        /// Looks up a stored identity by address; the flag passed to the store is true for any
        /// address type other than public. It converts a match using the programmer's identity
        /// address as the local public address. It returns null when nothing matches or when the
        /// programmer identity was not cached at open.
        /// </summary>
        internal DeviceIdentity TryResolveKnownDeviceIdentity(DeviceAddress deviceAddress,
            BleDeviceAddressType addressType)
        {
            DeviceIdentity resolvedDeviceIdentity = null;
            if (IdentityStoreDictionary.TryGetValue(deviceAddress, addressType != BleDeviceAddressType.Public, out var cachedIdentity))
            {
                if (_cachedProgrammerIdentity != null)
                {
                    resolvedDeviceIdentity = NoahlinkWireless2DeviceIdentityParser.CreateNlw2DeviceIdentityFromZenrovioDeviceIdentity(
                        cachedIdentity, _cachedProgrammerIdentity.IdentityAddress.Value,
                        AddressType.Public);
                }
            }
            return resolvedDeviceIdentity;
        }

        /// <summary>
        /// Handles one scan report. Cheap checks come first: signal strength, a blank address, and
        /// a session already ended on its first result. Then a device advertising its public
        /// identity may trigger a resolving-list clear. Next come the address filter and the
        /// manufacturer-data filters. The advertisement is built and, if it meets the settings,
        /// handed to the session's results.
        /// </summary>
        private async Task OnDeviceDiscoveredAsync(
            ScannedDeviceUpdateEventArgs args,
            BleDeviceDiscoverySettings scanSettings,
            IBleAdvertisementFilter adFilter,
            IBleDiscoverySessionResults bleDiscoveredDevices,
            CancellationTokenSource cancelScanToken)
        {
            IBleDevice scannedDevice = args.BleDevice;


            AdvertisementTypes advertising = AdvertisementTypes.None;

            var rssi = scannedDevice.AdvertisingDataStore.RSSI;

            // The signal-strength check runs before any other work, so weak reports are dropped
            // cheaply.
            if (!adFilter.EagerlyCheckIfSignalStrengthThresholdFilterPasses(rssi))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(scannedDevice.Address))
            {
                return;
            }

            // When the session ends on its first result and has already been cancelled, later
            // reports arriving before the scanner stops are ignored.
            if (scanSettings.EndDiscoveryOnFirstResult)
            {
                if (cancelScanToken?.IsCancellationRequested == true)
                {
                    return;
                }
            }

            advertising = scannedDevice.AdvertisingDataStore.Advertisement;
            var deviceAddress = scannedDevice.ActualAddress.ToDeviceAddress();

            Log($"Discovered device at address {deviceAddress} and RSSI {rssi}");

            var zenrovioAddressType = scannedDevice.AddressType;

            // A device seen with its public identity address may still be on the resolving list.
            // The report is dropped whenever the helper returns true, which is every case except a
            // failed clear.
            if (scannedDevice.AddressType == BleAddressType.PublicIdentity)
            {
                // Remove this address from the resolving list. This *can* happen if the transceiver was left on and
                // the resolving list is still present from a prior connection without disconnecting. We don't get
                // the identity from the devices when removing/clearing our lists so they will remain in the list and
                // eventually force the transceiver into basic scan mode.
                if (await TryRemoveDeviceFromResolvingListDuringDiscoveryAsync(scannedDevice).ConfigureAwait(false))
                {
                    return;
                }
            }

            // Public and public-identity addresses get an `Unknown` subtype. A random address gets
            // the subtype derived from its own bits.
            var discoveredAddress =
                new BleDeviceAddress(deviceAddress,
                    zenrovioAddressType == BleAddressType.PublicIdentity || zenrovioAddressType == BleAddressType.Public
                        ? BleDeviceAddressType.Unknown
                        : deviceAddress.GetSubTypeOfRandomAddress());

            // The filter takes the address by reference and may change it; the changed value is
            // used for the advertisement and the result store.
            if (!adFilter.EagerlyCheckIfDeviceAddressFilterPasses(
                    ref discoveredAddress))
            {
                return;
            }

            // handle extended advertising.

            var foundAppropriateAdTypes = new List<IBleAdvertisingData>(2);

            // Legacy and extended manufacturer sections are both collected into the same list. The
            // extended flag on each section records where it came from.
            var hasLegacyAdData =
                advertising.HasFlag(AdvertisementTypes.Legacy) ?
                    TryParseManufacturerSpecificAdData(scannedDevice.AdvertisingDataStore.AdDataLegacy,
                        false, foundAppropriateAdTypes) : false;

            var hasExtendedAdData =
                advertising.HasFlag(AdvertisementTypes.Extended) ?
                    TryParseManufacturerSpecificAdData(scannedDevice.AdvertisingDataStore.AdDataExtended,
                        true, foundAppropriateAdTypes) : false;

            // The filter may remove unwanted sections from the list. Returning false drops the
            // whole report.
            if (!adFilter.EagerlyCheckExtendedAndOrLegacyAdFiltersAndRemoveUnwantedAds(foundAppropriateAdTypes))
            {
                return;
            }

            // Example: a report flagged only `Connectable` makes `supportsLegacyAdvertising` true
            // and `supportsExtendedAdvertising` false.
            var supportsExtendedAdvertising = ((advertising & AdvertisementTypes.Legacy) |
                                               (advertising & AdvertisementTypes.PeriodicExtended) |
                                               (advertising & AdvertisementTypes.Extended))
                                              != AdvertisementTypes.None;

            var supportsLegacyAdvertising = ((advertising & AdvertisementTypes.Legacy) |
                                             (advertising & AdvertisementTypes.Scannable) |
                                             (advertising & AdvertisementTypes.Connectable))
                                            != AdvertisementTypes.None;


            // The advertising data is converted with the manufacturer sections replaced by the
            // filtered list, so the discovery information sees only the sections that passed the
            // filter.
            var advertisement = new BleAdvertisement(
                ref discoveredAddress,
                rssi,
                ConvertNoahlinkWirelessAdvertisingDataToZenrovioTypes(scannedDevice.AdvertisingDataStore?.AdData,
                    foundAppropriateAdTypes),
                supportsLegacyAdvertising,
                supportsExtendedAdvertising
            );

            var discoveryInformation = adFilter.CreateDiscoveryInformationIfAdMeetsDiscoverySettings(
                    ref advertisement);

            // Null means the advertisement does not meet the discovery settings, and the device is
            // not recorded.
            if (discoveryInformation == null)
            {
                return;
            }

            bleDiscoveredDevices.ProcessDiscoveryInformation(ref discoveredAddress, discoveryInformation);
        }

        /// <summary>
        /// Appends one section per manufacturer-specific entry in `adData`, tagged legacy or
        /// extended, and returns true if at least one was added. Exceptions are logged at debug
        /// level and reported as false. Sections added before the exception stay in the list.
        /// </summary>
        private bool TryParseManufacturerSpecificAdData(IAdData adData,
            bool isExtendedAdvertisement, List<IBleAdvertisingData> addToThisList)
        {
            try
            {
                // Each entry is cast with `as`, so an entry of another type becomes null, and the
                // loop below then throws on it.
                var manufacturerSpecificData = adData?.DataTypes?.GetByName(ManufacturerAdDataTypeKey)
                    ?.Select(x => x as ManufacturerSpecificDataType);
                var retvalue = false;

                if (manufacturerSpecificData != null)
                {
                    foreach (var manufacturerAd in manufacturerSpecificData)
                    {
                        retvalue = true;
                        addToThisList.Add(new BleManufacturerSpecificAdDataSection(
                            manufacturerAd.RawData.AsArray(),
                            manufacturerAd.CompanyIdentifierCode,
                            isExtendedAdvertisement));
                    }
                }

                return retvalue;
            }
            catch (Exception ex)
            {
                Logger.Debug($"Caught {ex.Message} checking for " +
                                     $"manufacturer specific ad data types");
            }

            return false;
        }

        /// <summary>
        /// Clears the whole resolving list because a device showed its public identity while
        /// scanning. Each device is limited to once per 5 seconds, and all devices together to once
        /// per 0.5 seconds. It returns true when a clear ran or was skipped by a limit, and false
        /// only when the clear threw.
        /// </summary>
        private async Task<bool> TryRemoveDeviceFromResolvingListDuringDiscoveryAsync(IBleDevice discoveredDevice)
        {

            long currentTicks = Stopwatch.GetTimestamp();

            // The per-device check uses integer division, so 4.9 seconds counts as 4. Example:
            // with a frequency of 10,000,000 ticks per second and 30,000,000 ticks elapsed, the
            // result is 3, which is below 5, so the clear is skipped.
            if (!_resolvingListClearedForSpecificDeviceCooldown.TryGetValue(discoveredDevice.ActualAddress,
                    out var lastClearTicks)
                || (currentTicks - lastClearTicks) / Stopwatch.Frequency >= 5)
            {
                // prevent doing this too rapidly.
                var lastTimeProcessed = Volatile.Read(ref _lastResolvingListClearedDuringDiscoveryTickCount);
                // Example: 4,000,000 ticks since the last clear at 10,000,000 ticks per second is
                // 0.4 seconds, which is below 0.5, so this report is skipped.
                if ((double)(currentTicks - lastTimeProcessed) / Stopwatch.Frequency < 0.5d)
                {
                    // don't allow the general resolving list remove to happen more frequently than every 1/2 second.
                    return true;
                }

                // Only the handler whose compare-exchange replaces the timestamp it read goes on;
                // a concurrent handler that read the same timestamp loses and returns.
                if (Interlocked.CompareExchange(ref _lastResolvingListClearedDuringDiscoveryTickCount,
                        currentTicks, lastTimeProcessed) != lastTimeProcessed)
                {
                    // don't compete with another thread that made it through first.
                    return true;
                }

                // Keeps the newer of the stored and the current timestamps. A stored value later
                // than this one means another handler already claimed this device.
                if (_resolvingListClearedForSpecificDeviceCooldown.AddOrUpdate(discoveredDevice.ActualAddress, currentTicks,
                        (_, ticksInDictionary) => ticksInDictionary > currentTicks
                            ? ticksInDictionary
                            : currentTicks) > currentTicks)
                {
                    // don't compete with another thread that made it through first.
                    return true;
                }

                try
                {
                    // Pauses the scan, clears the list and the held device objects, and resumes
                    // the scan; the identity store is left untouched.
                    await RemoveIdentityFromResolvingListAndOptionallyForgetIdentityAsync(true)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Error(
                        $"Caught {ex.Message} attempting to pause scanning, clear the resolving list, and resume scanning", ex);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Converts the programmer's advertising data into a dictionary keyed by advertising type.
        /// It returns null when there are no items, and skips empty groups. When a filtered list is
        /// given, that list replaces the manufacturer-specific group.
        /// </summary>
        private static IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>>
            ConvertNoahlinkWirelessAdvertisingDataToZenrovioTypes(
                Nibelung2.CPD.Device.IAdData nlwAdData,
                IReadOnlyList<IBleAdvertisingData> filteredManufacturerSpecificAdDataSectionsToUseInstead = null
            )
        {
            if (nlwAdData?.DataTypes?.Items == null)
            {
                return null;
            }

            // Sized for one entry per source group; the empty groups skipped below leave some of
            // it unused.
            var strkAdData = new Dictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>>(nlwAdData.DataTypes.Items.Count);

            foreach (var dataTypeKvp in nlwAdData.DataTypes.Items)
            {
                if(dataTypeKvp.Value.Length == 0)
                {
                    continue;
                }

                // The group's type comes from its first element only. Example: a group whose first
                // element has field type 0xFF maps to the key `(AdvertisingDataType)255`.
                var strkType = (AdvertisingDataType)(byte)dataTypeKvp.Value[0].DataFieldType;

                // An empty filtered list still replaces the group, so the result then holds a
                // manufacturer entry with no sections.
                if (filteredManufacturerSpecificAdDataSectionsToUseInstead != null && strkType == AdvertisingDataType.ManufacturerSpecificData)
                {
                    // Add throws if two groups map to the same advertising type. Only
                    // ConvertNoahlinkWirelessAdvertisingDataToZenrovioTypes's caller would see
                    // that.
                    strkAdData.Add(strkType, filteredManufacturerSpecificAdDataSectionsToUseInstead);
                }
                else
                {
                    // Every element in a non-manufacturer group is copied with the group's type
                    // and its raw bytes.
                    var items = new List<IBleAdvertisingData>(dataTypeKvp.Value.Length);
                    foreach (var nlwAd in dataTypeKvp.Value)
                    {
                        items.Add(new BleAdvertisingData(strkType, nlwAd.RawData.AsArray()));
                    }
                    strkAdData.Add(strkType, items);
                }
            }

            return strkAdData;
        }
    }
}
