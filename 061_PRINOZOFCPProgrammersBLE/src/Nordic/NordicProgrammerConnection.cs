/*
 * Wraps a Nordic BLE dongle as a programmer connection. It opens the dongle, runs advertisement
 * scans, and connects to peripherals by address. Opening through CreateAsync or
 * OpenImplementationAsync sets Dongle, and most other members need it to be set. A scan holds a
 * single-call lock for its whole run. It holds the resolving-list writer lock only while it
 * rewrites the dongle IRK, so outside callers holding the reader lock keep that rewrite out. Scan
 * reports pass through the ad filter into a discovery session. Entries keyed by resolvable private
 * addresses are then re-keyed to their resolved addresses before the collected devices are
 * returned.
 */
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.Central;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.FCP.Programmers;
using System.Collections.Concurrent;
using Zenrovio.DALNOREN.NordicBLE.BLE.Discovery;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    /// <summary>
    /// Represents a connection to a Nordic programming device
    /// </summary>
    public sealed class NordicProgrammerConnection : BleProgrammerConnection, IInternalNordicResolvingListLock
    {
        #region Constructors

        /// <summary>
        /// Constructor to create a connection object to the passed transceiver and connect 
        /// to the device. Calling /OpenAsync is not required after using this constructor.
        /// </summary>
        /// <param name="transceiverInfo"></param>
        /// <param name="logger"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<NordicProgrammerConnection> CreateAsync(BleTransceiverInfo transceiverInfo, ICategorizedLogger logger, CancellationToken cancellationToken = default)
        {
            // The caller gets back an already opened connection. If opening fails, the error is
            // logged, the half-built connection is disposed so the dongle is released, and the
            // original exception is rethrown.
            var connection = new NordicProgrammerConnection(transceiverInfo, logger);
            try
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger?.Error($"Caught {ex.Message} attempting to open transceiver in NordicProgrammerConnection.", ex);
                connection?.Dispose();
                throw;
            }

            return connection;
        }

        /// <summary>
        /// Readers take this lock through AcquireClearResolvingListLockAsReaderAsync.
        /// ScanForDevicesAsync takes it as writer around the IRK rewrite, so that rewrite waits for
        /// all readers to finish.
        /// </summary>
        private readonly AsyncReaderWriterLock _resolvingListReaderWriterLock = new AsyncReaderWriterLock();
        /// <summary>
        /// Held for the whole of ScanForDevicesAsync, so overlapping scan calls on one connection
        /// run one after another.
        /// </summary>
        private readonly AsyncLock _singleDiscoveryCallLock = new AsyncLock();

        /// <summary>
        /// Initializes a new instance of the <see cref="NordicProgrammerConnection"/> class.
        /// </summary>
        /// <param name="transceiverInfo"></param>
        /// <param name="logger"></param>
        public NordicProgrammerConnection(BleTransceiverInfo transceiverInfo, ICategorizedLogger logger) : base(transceiverInfo, logger)
        {
            // Kept so OpenImplementationAsync can look up the port when it builds the dongle.
            _portLabel = transceiverInfo;
        }

        #endregion


        #region Public Member(s)

        /// <summary>
        /// Nordic dongle instance the programmer connection wraps.
        /// </summary>
        public INordicBLEDongle Dongle { get; private set; }

        /// <summary> Nordic Programmer Type </summary>
        public override ProgrammerType ProgrammerType => ProgrammerType.Nordic;

        public override Version MinimumSupportedFirmwareVersion { get; } = new Version(1, 0, 4, 4);

        /// <summary>
        /// Set once from the static getter, which builds a new settings object on each read, so
        /// every connection holds its own instance.
        /// </summary>
        public override Connection.Discovery.BleDeviceDiscoverySettings DefaultBleDeviceDiscoverySettings { get; } = GetDefaultWirelessDiscoverySettings;

        /// <summary>
        /// A new parameters object is built on every read.
        /// ConnectToBleDeviceByAddressImplementationAsync falls back to it whenever no settings are
        /// passed.
        /// </summary>
        public override IBleConnectionParameters DefaultBleConnectionParameters => new BleConnectionParameters(
            connectionInterval: 7.5,
            supervisionTimeout: 3000,
            latency: 0
        );

        /// <summary>
        /// Closes the dongle connection. When Dongle was never set, the null-conditional gives a
        /// completed task instead.
        /// </summary>
        protected override ValueTask DisposeAsyncCore()
            => new ValueTask(((IConnectable)Dongle)?.CloseConnection() ?? Task.CompletedTask);

        /// <summary>
        /// Blocks on the dongle's async dispose, which makes synchronous disposal wait until the
        /// dongle is released.
        /// </summary>
        protected override void Dispose(bool disposing) => Dongle?.DisposeAsync().AwaitSynchronously();

        /// <summary>
        /// Dongle must already be set by opening; this member does no null check.
        /// </summary>
        public override Task<Version> GetProgrammerFirmwareVersionAsync() => Dongle.GetDongleFirmwareVersion();

        #endregion


        #region Protected Member(s)

        /// <summary>
        /// A dongle is built from the stored port only on the first open. Later opens reuse it and
        /// reopen it only if it is closed. The bond keys are cleared on every open.
        /// </summary>
        protected override async Task OpenImplementationAsync(CancellationToken cancellationToken = default)
        {
            // Setup the dongles security manager settings
            ISecurityManagerParams defaultSecurityManagerSettingsToUse = NordicBLEDongle.DefaultSecurityManagerSettings;
            // private key generation and ECDH/key exchange is always used now
            defaultSecurityManagerSettingsToUse.sm_sc = 1;

            if (Dongle == null && _portLabel != null)
            {
                Dongle = await NordicBLEInstanceProvider.DongleEnumerator.ConstructAndOpenNordicBLEDongle(
                    _portLabel.Port,
                    defaultSecurityManagerSettingsToUse,
                    cancellationToken).ConfigureAwait(false);
            }

            // Open the connection with the dongle
            try
            {
                if (!Dongle.IsOpen)
                {
                    // The dongle is given five seconds to open.
                    await Dongle.OpenConnection(TimeSpan.FromSeconds(5), cancellationToken).ConfigureAwait(false);
                }

                // Clear bond keys in the security manager's cache that PC connects from last session. Consumption products don't need to do this so don't
                // copy this implementation from here over to other projects which are anticipated to only use one smp peripheral identity master security key.
                await Dongle.ClearAllBondKeysAsync().ConfigureAwait(false);

                // Older dongles have some issues, so we just disable this feature on them
                if (Dongle.FirmwareVersion < new Version(2, 0))
                {
                    // Firmware below 2.0 turns sm_sc off again on the same settings object and
                    // pushes it to the dongle. Newer firmware keeps the value set above, which
                    // went to the dongle when it was constructed.
                    defaultSecurityManagerSettingsToUse.sm_sc = 0;
                    await Dongle.SetSecurityManagerParams(defaultSecurityManagerSettingsToUse, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Formatted with the invariant culture and written to the BLE log before the
                // exception is rethrown to the caller.
                BLELogging.LogString(FormattableString.Invariant($"Failed to open dongle {Dongle.PortName}, caught {ex.Message}"), true);
                throw;
            }
        }

        #endregion

        #region Public IResolvingListLock implementations

        /// <inheritdoc />
        public AwaitableDisposable<IDisposable> AcquireClearResolvingListLockAsReaderAsync(CancellationToken cancellationToken = default)
            => _resolvingListReaderWriterLock.ReaderLockAsync(cancellationToken);

        #endregion

        #region Methods

        protected override async Task<IReadOnlyCollection<IProgrammableDevice>> ScanForDevicesAsync(Connection.Discovery.BleDeviceDiscoverySettings bleScanSettingsOverride = null, IProgress<IProgrammableDevice> deviceReporter = null, CancellationToken cancellationToken = default)
        {
            // The discard variable keeps the single-call lock until the method returns, including
            // the resolution pass after the scan.
            using var _ = await _singleDiscoveryCallLock.LockAsync(cancellationToken).ConfigureAwait(false);
            using (await _resolvingListReaderWriterLock.WriterLockAsync(cancellationToken).ConfigureAwait(false))
            {
                // The current IRK is copied first so it can be restored after the filter IRK is
                // written. Both writes happen under the writer lock, so reader-lock holders never
                // see the filter IRK in place.
                var originalIrk = Dongle.IRK.ToArray();
                var irkForFilter = IdentityResolvingKeyCollection.AllZeroIrk.ToArray();
                await Dongle.SetIrkAsync(irkForFilter).ConfigureAwait(false);
                await Dongle.SetIrkAsync(originalIrk).ConfigureAwait(false);
            }
            // Caller settings replace the defaults as a whole; they are not merged field by field.
            var discoveryToUse = bleScanSettingsOverride ?? DefaultBleDeviceDiscoverySettings;
            // FilterDuplicates is false, so repeated reports from one device all reach the
            // callback. Passive follows the chosen settings.
            Zenrovio.DALNOREN.NordicBLE.BLE.Discovery.IGAPDiscoveryParams gapDiscoveryParams = new GAPDiscoveryParams
            {
                FilterDuplicates = false,
                FilterPolicy = 0,
                ITLvl = 0x20,
                Window = 0x10,
                Limited = false,
                Passive = discoveryToUse.PassiveDiscovery
            };

            // The linked source can end the scan on its own terms, such as a first result, without
            // cancelling the caller's token.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var (discoveredDevices, adFilter) = GetDiscoverySessionAndAdFilter(discoveryToUse, linkedCts, deviceReporter, true, false);
            IProgress<IPeriphDiscoveryScan> scanCallbackHandler = null;
            // Progress<T> captures the current synchronization context when it is built. Creating
            // it with no context means scan reports are handled on the thread pool rather than
            // posted back to the caller's context.
            SynchronizationContextSwitcher.NoContext(() => scanCallbackHandler = new Progress<IPeriphDiscoveryScan>(scanResults =>
            {
                try
                {
                    // Reports that arrive after the scan has been cancelled are dropped.
                    if (linkedCts.IsCancellationRequested)
                    {
                        return;
                    }

                    // The signal check is cheap, so it runs before any address conversion or
                    // payload parsing.
                    if (!adFilter.EagerlyCheckIfSignalStrengthThresholdFilterPasses(scanResults.RSSI))
                    {
                        return;
                    }

                    var address = scanResults.Address.ToBleDeviceAddress();

                    if (!adFilter.EagerlyCheckIfDeviceAddressFilterPasses(ref address))
                    {
                        return;
                    }

                    var isExtendedAd = scanResults.IsExtendedAdvertisement;
                    Dictionary<AdvertisingDataType, List<IBleAdvertisingData>> advertisingDataGroupedByType = null;
                    // Parsing happens only when payload bytes exist. Otherwise the grouping stays
                    // null and the advertisement is built with null data.
                    if (scanResults.AdvertisingData?.Any() == true)
                    {
                        advertisingDataGroupedByType = BleAdvertisingData.ParseRawAdvertisingDataPayloadAsAdvertisingDataStructures(
                            scanResults.AdvertisingData.ToArray(),
                            isExtendedAd
                        );
                    }

                    List<IBleAdvertisingData> parsedManufacturerSpecificAdDataStructures = null;
                    // If there is no grouping or no manufacturer-specific entry, the list stays
                    // null, and the filter receives null.
                    advertisingDataGroupedByType?.TryGetValue(AdvertisingDataType.ManufacturerSpecificData, out parsedManufacturerSpecificAdDataStructures);

                    if (!adFilter.EagerlyCheckExtendedAndOrLegacyAdFiltersAndRemoveUnwantedAds(parsedManufacturerSpecificAdDataStructures))
                    {
                        return;
                    }

                    if (parsedManufacturerSpecificAdDataStructures != null)
                    {
                        // The list the filter worked on is stored back under its type, so the
                        // advertisement carries the filtered entries.
                        advertisingDataGroupedByType[AdvertisingDataType.ManufacturerSpecificData] = parsedManufacturerSpecificAdDataStructures;
                    }

                    // Both directed and undirected connectable PDUs count as connectable.
                    // Scannable undirected PDUs and scan responses count as scannable.
                    var connectable = scanResults.AdvertiseType == AdvertisingPDUType.ConnectableDirected || scanResults.AdvertiseType == AdvertisingPDUType.ConnectableUndirected;
                    var scannable = scanResults.AdvertiseType is AdvertisingPDUType.ScannableUndirected or AdvertisingPDUType.ScanRSP;
                    var advertisement = new BleAdvertisement(
                        ref address,
                        (int)scanResults.RSSI,
                        advertisingDataGroupedByType?.ToDictionary(
                            x => x.Key,
                            x => (IReadOnlyList<IBleAdvertisingData>)x.Value.AsReadOnlyList()
                        ),
                        scannable,
                        connectable);


                    // A null result means the advertisement fails the discovery settings and is
                    // not recorded.
                    var discoveryData = adFilter.CreateDiscoveryInformationIfAdMeetsDiscoverySettings(ref advertisement);

                    if (discoveryData == null)
                    {
                        return;
                    }

                    // Recorded under the advertiser's address, so later reports from the same
                    // address go to the same entry.
                    discoveredDevices.ProcessDiscoveryInformation(ref address, discoveryData);
                }
                catch (OperationCanceledException) { } // swallow operation cancelled
                catch (Exception ex)
                {
                    // Errors are logged at trace level through a lambda, so the message is built
                    // only if trace runs. They are not passed to the scanner, so one bad report
                    // does not stop the scan.
                    Logger?.Trace(
                        () => $"OnNewAdvertisementOrScanResponse Caught unhandled exception {ex.Message}{Environment.NewLine}\t{scanResults?.Address}:{scanResults?.AdvertiseType}, {scanResults?.AdvertisingData?.ToHexString(" ")}"
                    );
                }
            }));

            try
            {
                await Dongle.DiscoveryScanner.ScanAndReturnAdvertisements(
                    linkedCts.Token,
                    discoveryToUse.DiscoveryDuration,
                    gapDiscoveryParams,
                    discoveryToUse.EndDiscoveryOnFirstResult,
                    scanCallbackHandler
                ).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // A cancellation from the caller is rethrown. So is any cancellation when the scan
                // is not set to end on its first result. Otherwise cancellation is how an early
                // end arrives, and the method goes on to return what was found.
                if (cancellationToken.IsCancellationRequested || !discoveryToUse.EndDiscoveryOnFirstResult)
                {
                    throw;
                }
            }

            // Allocated only when a resolvable entry actually resolves. Changes are queued here
            // and applied after the loop, so the loop walks an unchanged set of entries.
            List<(
                BleDeviceAddress SrcAddress,
                IBleDiscoveryInformation DiscoveryToAdd,
                bool IsKnownAddress
            )> deviceAddressToAttemptToUpdateInProgrammerDiscoveryInfo = null;
            foreach (var pair in discoveredDevices.DiscoveredDevices)
            {
                BleDeviceAddress pairKey = pair.Key;
                // Only entries keyed with a resolvable private address are candidates for address
                // resolution. All other entries are returned as they are.
                if (pairKey.Type != BleDeviceAddressType.RandomResolvable)
                {
                    continue;
                }

                IBleDeviceIdentity deviceIdentity = pair.Value.DeviceIdentity;
                // Entries without a stored identity, or with a null or zero IRK, keep their
                // original key.
                if (deviceIdentity == null || deviceIdentity.IdentityResolvingKey.GetIsIrkNullOrZero())
                {
                    continue;
                }

                // The dongle is asked about the scanned address as a random address. A failed
                // lookup leaves the entry untouched.
                var (resolved, resolvedAddress) = await Dongle.TryGetPeerRandomAddressFromIdentityAddressAsync(
                    pairKey.Address.ToBLEAddr(AddressType.Random)).ConfigureAwait(false);
                if (!resolved)
                {
                    continue;
                }

                var resolvedAddressAsBleDeviceAddress = resolvedAddress.ToBleDeviceAddress();
                // Rebuilt under the resolved address, reusing the stored signal strength, data and
                // flags from the scanned entry.
                var advertisement = new BleAdvertisement(
                    ref resolvedAddressAsBleDeviceAddress,
                    pair.Value.SignalStrength,
                    pair.Value.AdvertisingData,
                    pair.Value.Scannable,
                    pair.Value.Connectable);

                // The removal of the original key is queued before any filter check. A resolved
                // entry therefore always leaves the result under its scanned key, even when its
                // resolved address then fails the filters.
                deviceAddressToAttemptToUpdateInProgrammerDiscoveryInfo ??= new();
                deviceAddressToAttemptToUpdateInProgrammerDiscoveryInfo.Add((
                    SrcAddress: pair.Key,
                    DiscoveryToAdd: pair.Value,
                    IsKnownAddress: false
                ));

                if (!adFilter.EagerlyCheckIfDeviceAddressFilterPasses(ref resolvedAddressAsBleDeviceAddress))
                {
                    continue;
                }

                // The rebuilt advertisement is checked together with the stored identity. A null
                // result leaves only the removal queued.
                var discoveryData = adFilter.CreateDiscoveryInformationIfAdMeetsDiscoverySettings(
                    ref advertisement, deviceIdentity, BleAdvertisingDeviceFilters.CheckedAdvertisingAddressAgainstAddressFilters);

                if (discoveryData == null)
                {
                    continue;
                }

                deviceAddressToAttemptToUpdateInProgrammerDiscoveryInfo.Add((
                    SrcAddress: resolvedAddressAsBleDeviceAddress,
                    DiscoveryToAdd: discoveryData,
                    IsKnownAddress: true
                ));
            }

            if (deviceAddressToAttemptToUpdateInProgrammerDiscoveryInfo != null)
            {
                foreach (var toUpdate in deviceAddressToAttemptToUpdateInProgrammerDiscoveryInfo)
                {
                    var srcAddress = toUpdate.SrcAddress;
                    // For example, an entry under resolvable address R that resolves to A and
                    // passes the filters queues (R, false) and then (A, true). R is removed and A
                    // is added, so the result lists the device once, under A.
                    if (!toUpdate.IsKnownAddress)
                    {
                        discoveredDevices.RemoveDiscoveryInformation(ref srcAddress);
                    }
                    else
                    {
                        discoveredDevices.AddOrUpdateDiscoveryInformationOnly(
                            ref srcAddress, toUpdate.DiscoveryToAdd);
                    }
                }
            }

            // Returns what remains in the session after the queued removals and additions have
            // been applied.
            return discoveredDevices.DiscoveredDevices.Values.ToList();
        }

        public void RemoveIdentityFromStore(DeviceAddress identityAddress)
            => IdentityStoreDictionary.RemoveDeviceIdentityFromStore(identityAddress, true);

        /// <summary>
        /// The text is always formatted with the invariant culture and returned. It is written to
        /// the BLE log, with LogHeader in front, only when BLE logging is enabled.
        /// </summary>
        private string LogString(string format, params object[] parameters)
        {
            var output = string.Format(CultureInfo.InvariantCulture, format, parameters);

            if (BLELogging.Enabled)
            {
                BLELogging.LogString($"{LogHeader}{output}", true);
            }

            return output;
        }

        protected override async Task<IExtendedBleDeviceConnection> ConnectToBleDeviceByAddressImplementationAsync(
            DeviceAddress addressToConnect, bool isPublicDeviceAddress, IBleConnectionParameters connectionSettings = null)
        {
            // Caller settings are used whole when given. Otherwise the defaults are used, and the
            // same choice is made again below for ConnectAsync.
            IGAPConnectionParameters connectionParameters
                = (connectionSettings ?? DefaultBleConnectionParameters).ToIGAPConnectionParameters();

            AddressType advertisingDeviceAddressType = isPublicDeviceAddress
                ? AddressType.Public
                : AddressType.Random;

            IBLEAddr addressToUseToConnect = addressToConnect.ToBLEAddr(advertisingDeviceAddressType);
            IPeripheralSecretStore peripheralSecretStore = null;
            // When the store has an identity for this address, its secret store is passed to the
            // connection. The connect target is also switched to the identity address, sent as a
            // public address.
            if (IdentityStoreDictionary.TryGetValue(addressToConnect, !isPublicDeviceAddress, out var identity))
            {
                Logger.Info($"{SerialNumber} has a known identity cached for {addressToConnect}, identity address: {identity.IdentityAddress}, IRK: {identity.IdentityResolvingKey.ToHexString(" ")}");
                peripheralSecretStore = DeviceIdentityConverter.CreatePeripheralSecretStoreFromDeviceIdentity(identity);
                addressToUseToConnect = identity.IdentityAddress.Value.ToBLEAddr(AddressType.Public);
            }

            IBLEPeripheral peripheral = null;
            NordicBleAidConnection newConnection = null;
            try
            {
                // this doesn't actually connect, its just a BLEPeripheral object
                peripheral = Dongle.CreatePeripheralWithoutConnecting(addressToUseToConnect, null, connectionParameters);
                Logger.Info($"{SerialNumber}: {nameof(IBLEPeripheral)} created to connect to {addressToUseToConnect}");

                // this does the actual connecting
                newConnection = new NordicBleAidConnection(
                    IdentityStoreDictionary, Dongle, this, SerialNumber,
                    peripheral, peripheralSecretStore);
                var connectionParams = connectionSettings ?? DefaultBleConnectionParameters;
                // The peripheral object built above has not connected yet; this call starts the
                // link using the chosen interval, timeout and latency.
                await newConnection.ConnectAsync(connectionParams.ConnectionInterval, connectionParams.SupervisionTimeout, connectionParams.Latency).ConfigureAwait(false);
                return newConnection;
            }
            catch (Exception ex)
            {
                BLELogging.LogString($"Caught {ex.Message} attempting to connection to {addressToConnect}", true);
                // Both the connection and the peripheral are disposed on failure, so nothing is
                // left holding the dongle, and then the exception is rethrown.
                newConnection?.Dispose();
                peripheral?.DisposeAsync().AwaitSynchronously();

                throw;
            }
        }

        public override async Task<IBleDeviceIdentity> GetDeviceIdentityByAddressAsync(DeviceAddress address, bool isIdentityAddress)
        {
            // The base lookup goes first. The dongle's own key store is asked only when the base
            // finds nothing, using the public address type for identity addresses and the random
            // type otherwise. If neither lookup finds anything, null is returned.
            var deviceIdentity = await base.GetDeviceIdentityByAddressAsync(address, isIdentityAddress).ConfigureAwait(false);
            if (deviceIdentity == null)
            {
                var (isKnown, secretStore) = await Dongle.TryGetPeripheralKeysByAddressAsync(address.ToBLEAddr(isIdentityAddress ? AddressType.Public : AddressType.Random)).ConfigureAwait(false);
                if (isKnown)
                {
                    deviceIdentity = DeviceIdentityConverter.CreateDeviceIdentityFromPeripheralSecretStore(secretStore);
                }
            }

            return deviceIdentity;
        }

        public override bool TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity programmerBleDeviceIdentity)
        {
            programmerBleDeviceIdentity = null;

            // get the address
            if (Dongle?.MACAddress?.GetIsEmptyAddress() != false)
            {
                return false;
            }

            var address = Dongle.MACAddress.ToDeviceAddress();

            // get the irk
            var irk = Dongle.IRK;

            // The identity carries only the dongle's address and its current IRK; bond keys are
            // left null.
            programmerBleDeviceIdentity = new BleDeviceIdentity(
                identityAddress: address,
                identityResolvingKey: new IdentityResolvingKeyCollection(irk),
                bondKeys: null);

            return true;
        }

        #endregion

        #region Private members

        private readonly BleTransceiverInfo _portLabel;

        private const string LogHeader = "Nordic Transceiver: ";
        /// <summary>
        /// The signal-strength threshold that the default discovery settings use.
        /// </summary>
        private const int DefaultRSSIThreshold = -72;

        /// <summary>
        /// Defaults to a two-second active scan that ends on its first result. It filters by signal
        /// strength and by a manufacturer company ID, leaves previously bonded devices out of the
        /// company-ID filter, and does no identifier filtering.
        /// </summary>
        private static BleDeviceDiscoverySettings GetDefaultWirelessDiscoverySettings => new BleDeviceDiscoverySettings(
            discoveryDuration: TimeSpan.FromSeconds(2),
            endOnFirstResult: true,
            passiveDiscovery: false,
            signalStrengthFilterThreshold: DefaultRSSIThreshold,
            manufacturerSpecificAdvertisementDataCompanyId: 0x00BA,
            excludePreviouslyBondedDevicesFromCompanyIdFilter: true,
            identifierFilterMode: BleIdentifierFilterOption.NoIdentifierFiltering
        );

        #endregion
    }
}
