/*
 * Runs one BLE discovery session at a time over the programmer connection and streams the data
 * read from each hearing aid it can reach. The programmer's discovery call runs in the background
 * and reports advertisements through an AdvertisementProgressReporter. Local handlers filter those
 * reports and push new devices, or devices worth a bondable-window-extension attempt, onto a
 * per-session queue. A consumer loop dequeues each one, paces and backs off connection attempts,
 * reads the aid's discovery info and yields it. Cache clears and single-address removals requested
 * from outside through an event and a queue are applied inside that same loop while the reporter
 * is paused, so the caches change on one path only.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Nito.AsyncEx;

using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.BleDeviceDiscovery
{
    public partial interface IBleDiscoveryWorker
    {
        /// <summary>
        /// Yields discovery data for each aid whose info was read, until discoveryDuration elapses,
        /// the token is cancelled or the programmer's discovery call returns; passing
        /// Timeout.InfiniteTimeSpan removes the duration limit.
        /// </summary>
        IAsyncEnumerable<IWirelessAidDiscoveryData> DiscoverBleDevicesAsync(BleDeviceDiscoverySettings discoverySettings, TimeSpan discoveryDuration, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Besides running discovery, exposes a per-instance session id and a cache that outside code
    /// can clear in full or by address while a session runs.
    /// </summary>
    public class BleDiscoveryWorker : IBleDiscoveryWorker, IHasBleDiscoverySessionId, IBleDiscoveryCache
    {
        /// <summary>
        /// Each instance takes the next value of a static counter shared by all instances, so ids
        /// are unique per process and the first one is 1 (the counter starts at 0 and Increment
        /// returns the new value).
        /// </summary>
        public int DiscoverySessionId { get; } = Interlocked.Increment(ref _sessionId);

        // Start the backoff at 2s and let it grow, only evicting the device from the backoff cache when we finally successfully connect.
        private const int FailedBleConnectionBackoffMillisecondsStart = 2000;
        /// <summary>
        /// Upper bound for the doubling backoff: repeated failures give 2000, 4000, 8000, then
        /// 16000 ms, and every later failure stays at 16000.
        /// </summary>
        private const int FailedBleConnectionBackoffMillisecondsMax = 16000;

        /// <summary>
        /// Once an aid's BondableWindowExtendedCount reaches this value, the manufacturer-data
        /// handler stops queueing extension attempts for it, so counts 0 to 2 still qualify.
        /// </summary>
        private const int MaximumBondableWindowExtensions = 3;

        /// <summary>
        /// Read as an unsigned 16-bit value from offset 0 of the manufacturer advertisement value;
        /// the discovery method copies it into the settings for one programmer type.
        /// </summary>
        public static readonly ushort ZenrovioAdvertisingDataCompanyId = ZenrovioBleUuids
            .ZenrovioManufacturerDataAdvertisementValue
            .GetUInt16(0);

        private readonly Logger _log;

        /// <summary>
        /// Supplies the programmer connection and instrument configuration; CanPerformDiscovery
        /// also requires it to report an active connection.
        /// </summary>
        private readonly IWirelessProgrammerModel _programmerModel;
        /// <summary>
        /// Gates the start of discovery through its two events and ShouldProceedWithDiscovery,
        /// which is checked again on each pass of the consumer loop.
        /// </summary>
        private readonly IWirelessCommunicationsManager _communicationsManager;
        /// <summary>
        /// Does the per-device connect-and-read that turns an advertisement into discovery data.
        /// </summary>
        private readonly WirelessAidDiscoveryInfoReader _aidDiscoveryInfoReader;

        /// <summary>
        /// Held for the whole enumeration, including while results are yielded, so a second call on
        /// the same worker waits until the first stream ends or is disposed.
        /// </summary>
        private readonly AsyncLock _discoverStartLock = new AsyncLock();

        /// <summary>
        /// Set by InvalidateDiscoveryCache and awaited by the consumer loop; several Set calls
        /// before the loop awaits it collapse into a single clear.
        /// </summary>
        private readonly AsyncAutoResetEvent _resetCacheEvent = new AsyncAutoResetEvent();
        /// <summary>
        /// Filled by MarkDeviceForCacheRemoval and drained one address per loop pass; it lives on
        /// the instance, so addresses queued between sessions are handled by the next one.
        /// </summary>
        private readonly AsyncProducerConsumerQueue<DeviceAddress> _addressToRemoveFromCacheQueue = new AsyncProducerConsumerQueue<DeviceAddress>();

        /// <summary>
        /// Aids whose info was read this cycle, each mapped to the advertisement last forwarded;
        /// used to skip repeat connections and to decide which ad changes reach
        /// DiscoveryInformationUpdated.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceAddress, IAdvertisementData> _currentCycleDiscoveredDevices = new ConcurrentDictionary<DeviceAddress, IAdvertisementData>(2, 32);

        /// <summary>
        /// The constructor only sets this to false, so connection pacing in the consumer loop
        /// applies whenever the cycle cache is not empty.
        /// </summary>
        private readonly bool _isTargetedDiscovery;
        /// <summary>
        /// Guards against queueing the same aid twice for an extension attempt; an entry stays
        /// until the consumer loop finishes or skips that aid, or the cache is cleared.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceAddress, bool> _devicesAddedToConnectQueue = new ConcurrentDictionary<DeviceAddress, bool>();
        /// <summary>
        /// Time the last connection attempt finished, success or failure; MinValue lets the first
        /// attempt go without delay, and as an instance field it carries over between sessions.
        /// </summary>
        private DateTimeOffset _lastConnectionAttemptTimestamp = DateTimeOffset.MinValue;

        public BleDiscoveryWorker(Logger log, IWirelessProgrammerModel programmerModel, IWirelessCommunicationsManager communicationsManager, WirelessAidDiscoveryInfoReader aidDiscoveryInfoReader)
        {
            _log = log;
            _programmerModel = programmerModel;
            _communicationsManager = communicationsManager;
            _aidDiscoveryInfoReader = aidDiscoveryInfoReader;

            _isTargetedDiscovery = false;
        }

        /// <summary>
        /// Starts device discovery over BLE. Identified devices will be delivered via the IAsyncEnumerator.
        /// </summary>
        public async IAsyncEnumerable<IWirelessAidDiscoveryData> DiscoverBleDevicesAsync(
            BleDeviceDiscoverySettings discoverySettings,
            TimeSpan discoveryDuration,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Both start events are awaited in turn; cancelling the token during either wait ends
            // the enumeration with an OperationCanceledException.
            await _communicationsManager.CanStartDiscoveryEvents.Left.WaitAsync(cancellationToken).ConfigureAwait(false);
            await _communicationsManager.CanStartDiscoveryEvents.Right.WaitAsync(cancellationToken).ConfigureAwait(false);

            // Checked after the waits, so a state that changed while waiting gives an empty
            // sequence.
            if (!CanPerformDiscovery())
            {
                yield break;
            }

            var bleProgrammerConnection = _programmerModel.ProgrammerConnection as IBleProgrammerConnection;
            if (bleProgrammerConnection.ProgrammerType == ProgrammerType.NoahlinkWireless2)
            {
                // Changes the caller's settings object in place before it is passed to the
                // programmer's discovery call.
                discoverySettings.RequireCompanyIdIfExtendedAdvertisementsIncludeManufacturerData = ZenrovioAdvertisingDataCompanyId;
            }

            var sb = new StringBuilder(420);
            // The summary is built in one buffer and logged once so the settings of a session
            // appear together.
            sb.AppendLine(FormattableString.Invariant($"{nameof(DiscoverBleDevicesAsync)} called on {bleProgrammerConnection.ProgrammerType} for session {DiscoverySessionId}."));
            sb.AppendLine(FormattableString.Invariant($"\tDuration {discoveryDuration.TotalMilliseconds} ms."));
            sb.AppendLine(FormattableString.Invariant($"\tCancellation requested: {cancellationToken.IsCancellationRequested}."));
            sb.AppendLine(FormattableString.Invariant($"\tCancellation possible: {cancellationToken.CanBeCanceled}."));
            sb.AppendLine(FormattableString.Invariant($"\tManufacturer Specific AD Data ID: {discoverySettings.ManufacturerSpecificAdvertisementDataCompanyId}."));
            sb.AppendLine(FormattableString.Invariant($"\tExclude bonded devices from AD Data ID (if not null): {discoverySettings.ExcludePreviouslyBondedDevicesFromCompanyIdFilter}."));
            sb.AppendLine(FormattableString.Invariant($"\tPassive discovery: {discoverySettings.PassiveDiscovery}."));
            sb.AppendLine(FormattableString.Invariant($"\tIdentifier filtering: {discoverySettings.FilterByDeviceIdentifierOption}."));
            sb.AppendLine(FormattableString.Invariant($"\tEnd discovery on first matching result: {discoverySettings.EndDiscoveryOnFirstResult}."));
            _log.BleInfo(sb.ToString());

            // The lock is released only when the using block ends, that is after the programmer's
            // discovery task has been awaited and the reporter disposed.
            using (await _discoverStartLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                // The linked source lets this method stop the programmer's discovery and the
                // consumer loop, on expiry or when the stream ends, without cancelling the
                // caller's token; the finally block below compares the two to log why the session
                // ended.
                var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                // The wrapper creates the reporter on the linked token with a 5-second estimate of
                // the longest failed connection and disposes it asynchronously when the block
                // exits.
                var awaitUsingWrapper = new AwaitUsingWrapper(_log, TimeSpan.FromSeconds(5), linkedTokenSource.Token);
                await using (awaitUsingWrapper.ConfigureAwait(false))
                {
                    var adReporter = awaitUsingWrapper.Reporter;

                    // Starts each session with an empty cycle cache so every aid heard is read
                    // again.
                    _currentCycleDiscoveredDevices.Clear();
                    // Per-session queue fed by the new-device and ad-change handlers and drained
                    // by the consumer loop.
                    var newDeviceAndBondableWindowExtensionQueue = new AsyncProducerConsumerQueue<IAdvertisementData>();

                    // Per-session backoff state, address to (time of last failed read, backoff in
                    // ms), shared by the new-device handler, the stop handler and the consumer
                    // loop.
                    var failedConnectionAdvertisingDevicesTimestamps = new ConcurrentDictionary<DeviceAddress, (DateTimeOffset timestamp, int backoffMilliseconds)>();

                    // The handlers are attached before the reporter is handed to
                    // StartDiscoveringDevicesAsync, so reports raised once discovery starts reach
                    // them.
                    adReporter.NewDeviceDiscovered += OnNewDeviceDiscovery;
                    adReporter.ManufacturerAdDataChanged += AdReporterOnManufacturerAdDataChanged;
                    adReporter.AidStoppedAdvertising += AdReporterOnAidStoppedAdvertising;

                    var programmerType = bleProgrammerConnection.ProgrammerType;

                    try
                    {
                        Task closedLoopDiscoveryTask = null;
                        try
                        {
                            _log.BleInfo($"Starting StartDiscoveringDevicesAsync on {programmerType}");
                            // Runs alongside the consumer loop; when this task completes, the loop
                            // ends.
                            closedLoopDiscoveryTask = bleProgrammerConnection.StartDiscoveringDevicesAsync(linkedTokenSource.Token, adReporter, discoverySettings);

                            if (discoveryDuration != Timeout.InfiniteTimeSpan)
                            {
                                // The duration is counted from here, after discovery has started;
                                // on expiry the linked token cancels both the loop and the
                                // programmer's discovery.
                                linkedTokenSource.CancelAfter(discoveryDuration);
                            }

                            await foreach (var deviceInfo in WaitForNextBleDeviceAndReadDiscoveryInfoAsync(
                                linkedTokenSource.Token,
                                newDeviceAndBondableWindowExtensionQueue,
                                closedLoopDiscoveryTask,
                                adReporter,
                                failedConnectionAdvertisingDevicesTimestamps)
                                .ConfigureAwait(false))
                            {
                                // Logged at info level for every aid handed to the caller,
                                // including extension attempts.
                                StringifyAdData(deviceInfo.AdvertisementData, $"Returning discovered (or extended window) aid {deviceInfo.SerialNumber} from address {deviceInfo.DeviceConnectionAddress} with the following ad data to the BLE state machine: {Environment.NewLine}\t", true);

                                yield return deviceInfo;
                            }
                        }
                        finally
                        {
                            // Not cancelled means the loop ended on its own or the caller stopped
                            // enumerating; cancelled with the caller's token untouched means the
                            // duration expired; otherwise the caller cancelled.
                            if (!linkedTokenSource.IsCancellationRequested)
                            {
                                _log.BleInfo($"Discovery ended on {programmerType} because the ending conditions provided by the caller were met.");
                            }
                            else if (!cancellationToken.IsCancellationRequested)
                            {
                                _log.BleInfo($"Discovery ended on {programmerType} because the discovery duration expired.");
                            }
                            else
                            {
                                _log.BleInfo($"Discovery ended on {programmerType} because the caller cancelled their token.");
                            }

                            // Cancel the linked token source to prevent WBLE from crashing while the programmer connection is
                            // running StartDiscoveringDevicesAsync.
                            linkedTokenSource?.Cancel();

                            try
                            {
                                // Awaiting here makes sure the programmer's discovery has finished
                                // before the handlers are detached and the reporter is disposed;
                                // an exception it ended with is logged and rethrown to whoever
                                // enumerates the stream.
                                await closedLoopDiscoveryTask!.ConfigureAwait(false);
                            }
                            catch (Exception e)
                            {
                                _log.BleError($"Discovery ended on {programmerType}, {nameof(IProgrammerConnection.StartDiscoveringDevicesAsync)} threw an unhandled exception.", e);
                                throw;
                            }

                            linkedTokenSource?.Dispose();
                        }
                    }
                    finally
                    {
                        // Detached in an outer finally so the handlers come off the reporter even
                        // when the inner block throws.
                        adReporter.NewDeviceDiscovered -= OnNewDeviceDiscovery;
                        adReporter.ManufacturerAdDataChanged -= AdReporterOnManufacturerAdDataChanged;
                        adReporter.AidStoppedAdvertising -= AdReporterOnAidStoppedAdvertising;
                    }

                    // The local handlers capture the linked source, settings, queue and backoff
                    // map of this session only.
                    void OnNewDeviceDiscovery(object sender, IAdvertisementData args)
                    {
                        // Reports that arrive after cancellation are dropped so nothing is queued
                        // for a loop that has ended.
                        if (linkedTokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        // An aid waiting for firmware-update confirmation is skipped unless the
                        // filter is either no filtering or the update-mode filter, which looks for
                        // such aids.
                        if (args.IsFirmwareUpdateConfirmationPending
                            && discoverySettings?.FilterByDeviceIdentifierOption != BleIdentifierFilterOption.NoIdentifierFiltering
                            && discoverySettings?.FilterByDeviceIdentifierOption != BleIdentifierFilterOption.FilterDeviceIsInUpdateMode_OverridesAddressAndIdentityFilters)
                        {
                            _log.BleInfo($"Skipping connecting to device {args.DeviceAddress} because it has a pending DFU confirmation handshake and we aren't specifically looking for it.");
                            return;
                        }

                        // Drops the report while the aid's backoff runs: a failure at T with 4000
                        // ms drops a report at T+3 s but queues one at T+5 s, where the loop
                        // checks the backoff again.
                        if (failedConnectionAdvertisingDevicesTimestamps.TryGetValue(args.DeviceAddress, out var failedTimestampAndBackoff)
                            && DateTimeOffset.UtcNow - failedTimestampAndBackoff.timestamp < TimeSpan.FromMilliseconds(failedTimestampAndBackoff.backoffMilliseconds))
                        {
                            return;
                        }

                        _log.BleInfo($"New device {args.DeviceAddress} enqueued for BLE discovery.");

                        newDeviceAndBondableWindowExtensionQueue.Enqueue(args);
                    }

                    // Decides for a changed advertisement whether to forward it to
                    // DiscoveryInformationUpdated and whether to queue the aid for a connection
                    // while its bondable window closes.
                    void AdReporterOnManufacturerAdDataChanged(object sender, (IAdvertisementData discoveredDevice, IAdvertisementData previousAdData) args)
                    {
                        if (linkedTokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        bool shouldExtendBondableWindowForConnection = false;
                        bool isWindowExtender = false;
                        bool shouldBriefyLogPreviousAdData = false;

                        // Cached means this cycle already read the aid's info; the stored value is
                        // the advertisement last forwarded.
                        var isCached = _currentCycleDiscoveredDevices.TryGetValue(args.discoveredDevice.DeviceAddress, out var previouslyForwardedAdData);

                        // An advertisement equal to the previous one matters only for a cached aid
                        // whose forwarded copy is now stale, the gap left when ads changed during
                        // a connection; that case is logged at info level.
                        if (args.discoveredDevice.AreAdvertisementsEquivalent(args.previousAdData))
                        {
                            if (!isCached)
                            {
                                return;
                            }

                            if (args.discoveredDevice.AreAdvertisementsEquivalent(previouslyForwardedAdData))
                            {
                                return;
                            }

                            _log.BleDebug($"We had cached ad data forwarded to the UI for {args.discoveredDevice.DeviceAddress}, but connected recently and have new ad data. Forwarding new ads for a few seconds to plug a gap.");
                            shouldBriefyLogPreviousAdData = true;
                        }

                        StringifyAdData(args.discoveredDevice, logAsInfo: shouldBriefyLogPreviousAdData);

                        // Extension is only considered for aids already read this cycle that hold
                        // a bond.
                        if (isCached
                            && args.discoveredDevice.AdvertisingDevice.BondExists)
                        {
                            // With a maximum of 3, an aid extended 3 or more times is refused
                            // further extensions.
                            var hitExtensionRetryLimit = args.discoveredDevice.BondableWindowExtendedCount >= MaximumBondableWindowExtensions;

                            // Case one: the window was open and not expiring and is now expiring;
                            // the aid is queued but the change is still forwarded.
                            if (args.previousAdData.IsBondable
                                && !args.previousAdData.IsBondableWindowExpiring
                                && args.discoveredDevice.IsBondableWindowExpiring)
                            {
                                // we saw the bond window start shutting down
                                shouldExtendBondableWindowForConnection = true;
                                isWindowExtender = false;
                            }
                            else if (args.discoveredDevice.ObservedAidLeavingItsBondableWindow && args.previousAdData.IsBondable)
                            {
                                // It was bondable, and now its not, so we might be able to sneak in a connection to it
                                shouldExtendBondableWindowForConnection = true;
                                // Case two: the aid was bondable and has now left its window; it
                                // is queued and, as an extender, the change is not forwarded.
                                isWindowExtender = true;
                            }

                            // At the limit both flags are cleared, so the change is forwarded and
                            // nothing is queued.
                            if (shouldExtendBondableWindowForConnection && hitExtensionRetryLimit)
                            {
                                _log.BleInfo($"Device {args.discoveredDevice.DeviceAddress} ({args.discoveredDevice.DeviceIdentity?.IdentityAddress}) was observed leaving its bondable window and doesn't qualify for more extensions.");
                                shouldExtendBondableWindowForConnection = false;
                                isWindowExtender = false;
                            }
                        }

                        if (!isWindowExtender)
                        {
                            DiscoveryInformationUpdated?.Invoke(this, args.discoveredDevice);
                        }

                        // TryAdd keeps an aid from being queued again until the loop has finished
                        // or skipped the previous entry.
                        if (shouldExtendBondableWindowForConnection && _devicesAddedToConnectQueue.TryAdd(args.discoveredDevice.DeviceAddress, true))
                        {
                            newDeviceAndBondableWindowExtensionQueue.Enqueue(args.discoveredDevice);
                        }
                    }

                    // Logs the stop, forwards it only for aids read this cycle, and drops any
                    // backoff so the aid's next appearance is tried at once.
                    void AdReporterOnAidStoppedAdvertising(object sender, (IAdvertisementData discoveredDevice, bool isInNonBondedSubscriptionWindow) args)
                    {
                        if (linkedTokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        var discoveredDevice = args.discoveredDevice;

                        StringifyAdData(discoveredDevice, FormattableString.Invariant($"STOPPED**; Advertising in nonbondable mode: {args.isInNonBondedSubscriptionWindow}"), true);

                        if (_currentCycleDiscoveredDevices.ContainsKey(discoveredDevice.DeviceAddress))
                        {
                            DiscoveryInformationUpdated?.Invoke(this, discoveredDevice);
                        }

                        failedConnectionAdvertisingDevicesTimestamps.TryRemove(args.discoveredDevice.DeviceAddress, out _);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one log entry per advertisement; the full ToString is written only for bondable
        /// ads, and otherwise only the window-leaving flag and extension count.
        /// </summary>
        private void StringifyAdData(IAdvertisementData adData, string prefix = null, bool logAsInfo = false)
        {
            var sb = new StringBuilder();

            if (!string.IsNullOrEmpty(prefix))
            {
                sb.Append(prefix);
            }

            sb.AppendLine(FormattableString.Invariant($"Received ad from {adData.DeviceAddress} {adData.DeviceIdentity?.IdentityAddress}."));

            if (adData.IsBondable)
            {
                sb.AppendLine(adData.ToString());
            }
            else
            {
                sb.AppendLine(FormattableString.Invariant($"IsBondable is false. Observed leaving bondable window: {adData.ObservedAidLeavingItsBondableWindow}, extension count: {adData.BondableWindowExtendedCount}"));
            }

            if (logAsInfo)
            {
                _log.BleInfo(sb.ToString());
            }
            else
            {
                _log.BleDebug(sb.ToString());
            }
        }

        /// <summary>
        /// Treats a missing manager or model as not allowed; both must report true. Checked at
        /// start and on each loop pass.
        /// </summary>
        private bool CanPerformDiscovery() =>
            (_communicationsManager?.ShouldProceedWithDiscovery ?? false)
            && (_programmerModel?.HasProgrammerConnection ?? false);

        /// <summary>
        /// Keeps up to four pending tasks and awaits whichever finishes first; only that task is
        /// replaced, so dequeues already pending stay pending across passes and no queued item is
        /// requested twice.
        /// </summary>
        private async IAsyncEnumerable<IWirelessAidDiscoveryData> WaitForNextBleDeviceAndReadDiscoveryInfoAsync(
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken,
            AsyncProducerConsumerQueue<IAdvertisementData> discoveredBleDeviceQueue,
            Task programmerStartDiscoveryCall,
            AdvertisementProgressReporter adReporter,
            ConcurrentDictionary<DeviceAddress, (DateTimeOffset timestamp, int backoffMilliseconds)> failedConnectionAdvertisingDevicesTimestamps)
        {
            var programmerType = _programmerModel.ProgrammerConnection.ProgrammerType;

            // Null entries are filtered out before Task.WhenAny below.
            var cachePurgeNotificationTask = _resetCacheEvent?.WaitAsync(cancellationToken);

            var discoveredDeviceDequeueTask = discoveredBleDeviceQueue.DequeueAsync(cancellationToken);
            var addressDequeueTask = _addressToRemoveFromCacheQueue.DequeueAsync(cancellationToken);

            while (!cancellationToken.IsCancellationRequested && CanPerformDiscovery())
            {
                IBleProgrammableDevice bleProgrammableAid = null;
                IWirelessAidDiscoveryData deviceInfo = null;

                try
                {
                    // When the token is cancelled, a cancelled dequeue task finishes here, and
                    // awaiting it below throws OperationCanceledException, which ends the stream.
                    var finishedTask = await Task.WhenAny(new[] {programmerStartDiscoveryCall, discoveredDeviceDequeueTask, cachePurgeNotificationTask, addressDequeueTask }.Where(t => t != null)).ConfigureAwait(false);

                    // Once the programmer's discovery call returns, the stream ends even if aids
                    // are still queued.
                    if (finishedTask == programmerStartDiscoveryCall)
                    {
                        _log.BleDebug($"{programmerType}'s {nameof(IProgrammerConnection.StartDiscoveringDevicesAsync)} call returned control to the caller.");
                        yield break;
                    }

                    if (finishedTask == cachePurgeNotificationTask)
                    {
                        _log.BleInfo("Clearing cache of advertising aids.");

                        // The reporter is paused while the three caches are cleared, then reset
                        // and resumed, so its tracking starts over together with them.
                        await adReporter.PauseAsync().ConfigureAwait(false);
                        _devicesAddedToConnectQueue.Clear();
                        _currentCycleDiscoveredDevices.Clear();
                        failedConnectionAdvertisingDevicesTimestamps.Clear();
                        await adReporter.ResetStateAndResumeIfPausedAsync().ConfigureAwait(false);

                        // Re-arms the wait so the next InvalidateDiscoveryCache call is seen.
                        cachePurgeNotificationTask = _resetCacheEvent.WaitAsync(cancellationToken);
                        continue;
                    }

                    if (finishedTask == addressDequeueTask)
                    {
                        // The task has already completed, so this returns the address at once.
                        var address = await addressDequeueTask.ConfigureAwait(false);
                        _log.BleInfo($"Device {address} marked for removal from cache of advertising aids.");

                        await adReporter.PauseAsync().ConfigureAwait(false);
                        _devicesAddedToConnectQueue.TryRemove(address, out _);
                        _currentCycleDiscoveredDevices.TryRemove(address, out _);
                        failedConnectionAdvertisingDevicesTimestamps.TryRemove(address, out _);

                        // Drops the address from the reporter's tracking as well, then resumes the
                        // reporter.
                        await adReporter.RemoveSpecificAddressFromTrackingAndResumeAsync(address).ConfigureAwait(false);

                        addressDequeueTask = _addressToRemoveFromCacheQueue.DequeueAsync(cancellationToken);
                        continue;
                    }

                    // The next dequeue is started right away so the following item is pending
                    // during the connection below.
                    var discoveredDevice = await discoveredDeviceDequeueTask.ConfigureAwait(false);
                    discoveredDeviceDequeueTask = discoveredBleDeviceQueue.DequeueAsync(cancellationToken);

                    bleProgrammableAid = discoveredDevice.AdvertisingDevice;
                    var isAlreadySeen = _currentCycleDiscoveredDevices.TryGetValue(bleProgrammableAid.DeviceAddress, out _);
                    // Extension candidates bypass the already-seen check so a cached aid can be
                    // reconnected while its window closes.
                    var shouldTreatAsExtensionEvent = discoveredDevice.GetIsCandidateForBondableWindowExtension();

                    if (isAlreadySeen && !shouldTreatAsExtensionEvent)
                    {
                        _log.BleDebug($"{bleProgrammableAid.DeviceAddress} already seen this cycle.");
                        continue;
                    }

                    // An unbonded aid is tried only while the reporter still lists it as a
                    // candidate, since without bond keys it can only be reached in its bondable
                    // window.
                    if (!bleProgrammableAid.BondExists && !adReporter.GetIsUnbondedAidACandidateToConnectTo(bleProgrammableAid.DeviceAddress))
                    {
                        _log.BleInfo($"Device {bleProgrammableAid.DeviceAddress} left its bondable window by the time the BLE device discovery queue got around to it. We don't have stored bond keys for it.");
                        continue;
                    }

                    bool recordedPreviousFailedConnectionWithNewAdvertisementData = false;

                    // Inside the backoff window the aid is skipped and released from the
                    // queued-set so a later ad change can queue it again; after the window, a new
                    // failure doubles the stored backoff.
                    if (failedConnectionAdvertisingDevicesTimestamps.TryGetValue(bleProgrammableAid.DeviceAddress, out var timestampAndBackoff))
                    {
                        if (DateTimeOffset.UtcNow - timestampAndBackoff.timestamp < TimeSpan.FromMilliseconds(timestampAndBackoff.backoffMilliseconds))
                        {
                            _log.BleDebug($"Skipping connecting to {bleProgrammableAid.DeviceAddress}, duration since last failure: {DateTimeOffset.UtcNow - timestampAndBackoff.timestamp}");
                            _devicesAddedToConnectQueue.TryRemove(bleProgrammableAid.DeviceAddress, out _);
                            continue;
                        }
                        else
                        {
                            _log.BleInfo($"We previously failed to connect to device {bleProgrammableAid.DeviceAddress} for discovery, but its backoff retry window has expired and we will try again.");
                            recordedPreviousFailedConnectionWithNewAdvertisementData = true;
                        }
                    }

                    // Spacing between attempts is 150 ms per aid read this cycle, at least 450 ms:
                    // 2 aids give 300 raised to 450, and 10 aids give 1500, so an attempt 200 ms
                    // after the last waits 1300 ms. With an empty cache there is no wait.
                    if (!_isTargetedDiscovery && _currentCycleDiscoveredDevices.Count > 0)
                    {
                        double minimumTimeBetweenConnectionAttempts = _currentCycleDiscoveredDevices.Count * 150;

                        if (minimumTimeBetweenConnectionAttempts < 3 * 150)
                        {
                            minimumTimeBetweenConnectionAttempts = 3 * 150;
                        }

                        var durationSinceLastConnectionAttempt = DateTimeOffset.UtcNow - _lastConnectionAttemptTimestamp;
                        if (durationSinceLastConnectionAttempt.TotalMilliseconds < minimumTimeBetweenConnectionAttempts)
                        {
                            // Cancelling the delay throws OperationCanceledException, which ends
                            // the stream.
                            await Task.Delay((int)(minimumTimeBetweenConnectionAttempts - durationSinceLastConnectionAttempt.TotalMilliseconds), cancellationToken).ConfigureAwait(false);
                        }
                    }

                    // The exception is held so the queue, backoff and reporter bookkeeping below
                    // runs before it is rethrown.
                    Exception e = null;
                    try
                    {
                        try
                        {
                            // Paired with MarkConnectionAttemptCompletedAsync below, which runs
                            // whether the read succeeded or failed.
                            await adReporter.MarkConnectionAttemptInProgressAsync(bleProgrammableAid.DeviceAddress, shouldTreatAsExtensionEvent).ConfigureAwait(false);
                            deviceInfo = await _aidDiscoveryInfoReader.GetWirelessAidDiscoveryInfoForDevice(discoveredDevice, DiscoverySessionId).ConfigureAwait(false);
                        }
                        catch (BleDeviceIdentityLostException)
                        {
                            _log.BleInfo($"{discoveredDevice.DeviceAddress} must be manually reset for WBLE to connect to it.");

                            // Builds discovery data from the advertisement alone; a non-null
                            // result counts as a success, so no backoff is recorded.
                            deviceInfo = new PiccoloWirelessAidDiscoveryData(_programmerModel.InstrumentConfigurationProvider, discoveredDevice, _log, DiscoverySessionId);
                        }
                    }
                    catch (Exception f)
                    {
                        e = f;
                    }

                    // Released on every outcome so the aid can be queued again later.
                    _devicesAddedToConnectQueue.TryRemove(bleProgrammableAid.DeviceAddress, out _);

                    // If we couldn't contact the aid to read initial discovery info, record back off state. (If we could and previously backed off, it would have happened earlier in the loop.)
                    TimeSpan? retryAfterTimeSpan = null;

                    // A first failure records 2000 ms; a failure after an expired backoff doubles
                    // it up to 16000.
                    if (deviceInfo == null)
                    {
                        if (recordedPreviousFailedConnectionWithNewAdvertisementData)
                        {
                            // The tuple is a copy, so the updated values are written back to the
                            // map afterwards.
                            timestampAndBackoff.backoffMilliseconds = Math.Min(FailedBleConnectionBackoffMillisecondsMax, timestampAndBackoff.backoffMilliseconds * 2);
                            timestampAndBackoff.timestamp = DateTimeOffset.UtcNow;
                            _log.BleInfo($"Setting connection retry backoff duration to {timestampAndBackoff.backoffMilliseconds}ms.");
                            failedConnectionAdvertisingDevicesTimestamps[bleProgrammableAid.DeviceAddress] = timestampAndBackoff;
                        }
                        else
                        {
                            failedConnectionAdvertisingDevicesTimestamps[bleProgrammableAid.DeviceAddress] = (DateTimeOffset.UtcNow, FailedBleConnectionBackoffMillisecondsStart);
                        }

                        // Set the retry window slightly shorter than the backoff duration to account for adv windows and some worst case timing
                        retryAfterTimeSpan = TimeSpan.FromMilliseconds((int)((failedConnectionAdvertisingDevicesTimestamps[bleProgrammableAid.DeviceAddress].backoffMilliseconds * .9275)));
                    }
                    else
                    {
                        // A successful read clears any backoff for the aid.
                        failedConnectionAdvertisingDevicesTimestamps.TryRemove(bleProgrammableAid.DeviceAddress, out _);
                    }

                    await adReporter.MarkConnectionAttemptCompletedAsync(deviceInfo != null, retryAfterTimeSpan).ConfigureAwait(false);

                    // Set after every attempt, failed or not, and used by the pacing check above.
                    _lastConnectionAttemptTimestamp = DateTimeOffset.UtcNow;

                    if (e != null)
                    {
                        // Rethrown with its original stack; the general catch below logs it and
                        // moves on, so one failing aid does not end the session.
                        ExceptionDispatchInfo.Capture(e).Throw();
                    }

                    // Reached only on success; after logging, the aid is stored in the cycle cache
                    // with the advertisement used, which makes later plain reports of it count as
                    // already seen.
                    _log.BleInfo($"Discovered aid {deviceInfo.SerialNumber} advertising at {bleProgrammableAid.DeviceAddress} with identity address (if known) {bleProgrammableAid.DeviceIdentity?.IdentityAddress}, window extension: {shouldTreatAsExtensionEvent}" +
                                 // ReSharper disable AccessToDisposedClosure
                                 $"{Environment.NewLine}\tFW Version: {deviceInfo.FirmwareVersion}, Firmware Config: {deviceInfo.FirmwareConfiguration}, Side: {deviceInfo.AidSide}, Cros: {deviceInfo.MarketedHearingAidConfiguration?.CrosDeviceType}, HAC ID: {deviceInfo.MarketedHearingAidConfiguration?.HearingAidConfigurationId}, DiscoveryStatus: {deviceInfo.DiscoveryStatus}");
                    // ReSharper restore AccessToDisposedClosure

                    _currentCycleDiscoveredDevices.AddOrUpdate(bleProgrammableAid.DeviceAddress, discoveredDevice, (x, y) => discoveredDevice);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation from the delay, a dequeue or the read ends the stream without
                    // an error.
                    yield break;
                }
                catch (Exception ex)
                {
                    // Other failures skip the aid with its backoff already recorded, and it stays
                    // out of the cycle cache so a later report can retry it.
                    _log.BleWarn($"Caught exception {ex.Message} attempting to connect to address {bleProgrammableAid?.DeviceAddress}, identity address (if known): {bleProgrammableAid?.DeviceIdentity?.IdentityAddress}", ex);
                    continue;
                }

                // Only a successful read gets here, so deviceInfo is set.
                yield return deviceInfo;
            }
        }

        /// <summary>
        /// Raised from inside the reporter's event handlers while a session runs, for advertisement
        /// changes and stop reports of aids read this cycle.
        /// </summary>
        public event EventHandler<IAdvertisementData> DiscoveryInformationUpdated;

        private static int _sessionId = 0;

        /// <summary>
        /// Only signals; the running consumer loop does the clear. With no session running, the
        /// event stays set and the next session's loop clears at its first pass.
        /// </summary>
        public void InvalidateDiscoveryCache()
        {
            _resetCacheEvent.Set();
        }

        /// <summary>
        /// Only queues the address; the running consumer loop removes it from the caches and the
        /// reporter, or the next session does if none is running.
        /// </summary>
        public void MarkDeviceForCacheRemoval(DeviceAddress deviceAddress)
        {
            _addressToRemoveFromCacheQueue.Enqueue(deviceAddress);
        }

        /// <summary>
        /// Lets the reporter, built on the session's linked token, be disposed with await using.
        /// </summary>
        private class AwaitUsingWrapper : IAsyncDisposable
        {
            // ReSharper disable once MemberCanBePrivate.Local
            public AdvertisementProgressReporter Reporter { get; }

            public AwaitUsingWrapper(Logger log, TimeSpan estimateForMaxFailedConnectionTime, CancellationToken cancellationToken = default)
            {
                Reporter = new AdvertisementProgressReporter(log, estimateForMaxFailedConnectionTime, cancellationToken);
            }

            /// <summary>
            /// Disposes the reporter asynchronously and awaits it.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                await Reporter.DisposeAsync().ConfigureAwait(false);
            }
        }
    }
}
