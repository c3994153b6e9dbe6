using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using Nito.AsyncEx;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace ProFit.Framework.Communications.BleDeviceDiscovery
{
    public class AdvertisementProgressReporter : IProgress<IProgrammableDevice>, IAsyncDisposable
    {
        public event EventHandler<IAdvertisementData> NewDeviceDiscovered;
        /// <summary>
        /// AdProgress reporter specifically doesn't track connectability, only ADs and a couple pieces auxiliary information.
        /// <para/>
        /// Event logic does not protect against the stopAdvertisingEventIfUntrackedProgrammerWasPreviouslyTracked from firing if you untrack the aid during an advertising gap or the eventual LostDevice event.
        /// </summary>
        public event EventHandler<(IAdvertisementData lastKnownDeviceState, bool stopAdvertisingEventIfUntrackedProgrammerWasPreviouslyTracked)> AidStoppedAdvertising;
        public event EventHandler<(IAdvertisementData newDeviceAdData, IAdvertisementData oldDeviceAdData)> ManufacturerAdDataChanged;

        private readonly CancellationTokenSource _discoverEndedToken;

        private readonly SemaphoreSlim _fieldLock = new SemaphoreSlim(1);
        private readonly Dictionary<DeviceAddress, AdvertisingDeviceTimestampAndStatus> _discoveredAidStatuses = new Dictionary<DeviceAddress, AdvertisingDeviceTimestampAndStatus>(16);
        private readonly ConcurrentDictionary<DeviceAddress, DateTimeOffset> _unbondedAidThatAdvertisedRecently = new ConcurrentDictionary<DeviceAddress, DateTimeOffset>(Environment.ProcessorCount, 8);

        private readonly TimeSpan _maximumConnectionAttemptDuration;
        private TimeSpan _timeSpentConnectingSinceLastMaintenanceSweep = TimeSpan.Zero;
        private DateTimeOffset _lastConnectionAttemptStartTimestamp = DateTimeOffset.UtcNow, _lastConnectionAttemptEndTimestamp = DateTimeOffset.UtcNow;
        private DateTimeOffset _lastMonitorLoopStartTimestamp = DateTimeOffset.UtcNow;
        private DeviceAddress _lastConnectionAttemptTarget = DeviceAddress.None;
        private DateTimeOffset? _lastResetCallTimestamp;
        private bool _isConnectionAttemptInProgress, _isBondableWindowBeingExtendedDuringConnectionAttempt;
        private bool _isPaused;

        private readonly Logger _log;

        private readonly Task _monitorRoutine;

        private const int MaxExpectedCountOfReceiverNotReadyAdsOnStartup = 4;

        public AdvertisementProgressReporter(Logger log, TimeSpan maximumProgrammerFailedConnectAttemptDuration, CancellationToken cancellationToken = default)
        {
            this._log = log.ThrowIfNull(nameof(log));
            this._discoverEndedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Doubling then clamping: a 3 s limit becomes 6 s, and a 2 s limit becomes 4 s, which
            // is raised to 5 s. A zero or negative input also ends up at 5 s.
            this._maximumConnectionAttemptDuration = TimeSpan.FromMilliseconds(maximumProgrammerFailedConnectAttemptDuration.TotalMilliseconds * 2);//multiply by two. Windows sends STOP COMMAND Commands to the connect routine trying 3 times under the hood. We need to plan for cases where we don't fire this callback frequently.
            if (_maximumConnectionAttemptDuration < TimeSpan.FromSeconds(5))//also, clamp to at least 5 seconds, because MarkConnectionAttemptInProgressAsync exists but isn't always called.
                this._maximumConnectionAttemptDuration = TimeSpan.FromSeconds(5);

            this._monitorRoutine = Task.Run(AidAdvertisementTimeoutMaintenanceRoutine);
            this._advertisementHandlingRoutine = Task.Run(AdvertisementConsumerRoutineAsync);
        }

        public async Task MarkConnectionAttemptInProgressAsync(DeviceAddress addressToConnectTo, bool isBondableWindowBeingExtended)
        {
            using (await _fieldLock.LockAsync().ConfigureAwait(false))
            {
                // Only one attempt may be marked at a time. Each start needs a matching
                // MarkConnectionAttemptCompletedAsync.
                if (_isConnectionAttemptInProgress)
                    throw new InvalidOperationException($"A connection attempt was already reported as in progress to {_lastConnectionAttemptTarget}");
                _lastConnectionAttemptTarget = addressToConnectTo;
                _lastConnectionAttemptStartTimestamp = DateTimeOffset.UtcNow;
                _isConnectionAttemptInProgress = true;
                this._isBondableWindowBeingExtendedDuringConnectionAttempt = isBondableWindowBeingExtended;
            }
        }

        public async Task MarkConnectionAttemptCompletedAsync(bool didConnectionAttemptSucceed, TimeSpan? durationToIgnoreAdsIfConnectionFailed = null)
        {
            using (await _fieldLock.LockAsync().ConfigureAwait(false))
            {
                // The elapsed time from the last start mark is added even if no start was marked
                // for this attempt.
                this._lastConnectionAttemptEndTimestamp = DateTimeOffset.UtcNow;
                this._isConnectionAttemptInProgress = false;

                //even failed connection attempts can advance this, so we can't just query IsConnectionAttemptInProgress every time ad messages arrive
                this._timeSpentConnectingSinceLastMaintenanceSweep += (this._lastConnectionAttemptEndTimestamp - this._lastConnectionAttemptStartTimestamp);

                // Completion applies to the last marked target. If that address is no longer
                // tracked, only the connection timing is updated.
                if (this._discoveredAidStatuses.TryGetValue(_lastConnectionAttemptTarget, out AdvertisingDeviceTimestampAndStatus aidStatus))
                {
                    aidStatus.FailedToConnectToAidForDiscovery = !didConnectionAttemptSucceed;
                    if (didConnectionAttemptSucceed)
                    {
                        // A success clears any ignore window set by an earlier failure.
                        aidStatus.IgnoreAdsFromFailedConnectionAttemptUntil = DateTimeOffset.MinValue;
                        aidStatus.LastSuccessfulConnectionAttemptTimestamp = DateTimeOffset.UtcNow;
                        // The extension is recorded only when the start mark said the bondable
                        // window was being extended.
                        if (this._isBondableWindowBeingExtendedDuringConnectionAttempt)
                            aidStatus.RecordBondableWindowExtension();
                    }
                    else if (durationToIgnoreAdsIfConnectionFailed.HasValue)
                        aidStatus.IgnoreAdsFromFailedConnectionAttemptUntil = DateTimeOffset.UtcNow + durationToIgnoreAdsIfConnectionFailed.Value;
                }
            }
        }

        /// <summary>
        /// IProgress for api ergonomics. Implmentation may drop items in the progress queue and continue.
        /// </summary>
        public void Report(IProgrammableDevice value)
        {
            if (!(value is IBleProgrammableDevice bleDevice))//windows BLE API stack does not callback for 802.15.4 or future transports
                return;

            if (_discoverEndedToken.IsCancellationRequested)
                return;//canceling our own token won't throw exceptions into the advertisement proc and cause a crash

            IBleAdvertisingData manufacturerSpecificAdData = null;
            IReadOnlyList<IBleAdvertisingData> manufacturerDataRecords = null;
            //manufacturer-specific data present, but none of it carries the expected header -> discard
            if (bleDevice.AdvertisingData?.TryGetValue(AdvertisingDataType.ManufacturerSpecificData, out manufacturerDataRecords) ?? false)
            {
                // The first two data bytes are read as a little-endian value on any platform.
                const ushort MdpAdDataHeaderValue = 0x00ba;
                // When several records match, the last one is used.
                manufacturerSpecificAdData = manufacturerDataRecords.LastOrDefault(x =>
                {
                    // Records shorter than two bytes cannot carry the header and are skipped.
                    if ((x.AdvertisingData?.Count ?? 0) < 2)
                        return false;
                    byte[] headerBytes = x.AdvertisingData.Take(2).ToArray();
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(headerBytes);
                    return BitConverter.ToUInt16(headerBytes, 0) == MdpAdDataHeaderValue;//check the first two data bytes
                });
                // Manufacturer data that has no matching record drops the ad. Ads with no
                // manufacturer data at all are still queued, with null data.
                if (manufacturerSpecificAdData == null)
                    return;
            }
            // The queue keeps Report off the lock. The auto-reset event can merge several Set
            // calls into one wake-up, which the consumer's drain loop handles.
            _adDataQueue.Enqueue(new(bleDevice, manufacturerSpecificAdData));
            _autoResetEvent.Set();
        }

        private readonly ConcurrentQueue<(IBleProgrammableDevice bleDevice, IBleAdvertisingData manufacturerSpecificAdData)> _adDataQueue = new ConcurrentQueue<(IBleProgrammableDevice bleDevice, IBleAdvertisingData manufacturerSpecificAdData)>();
        private readonly AsyncAutoResetEvent _autoResetEvent = new AsyncAutoResetEvent(false);
        private readonly Task _advertisementHandlingRoutine;
        private async Task AdvertisementConsumerRoutineAsync()
        {
            while (!_discoverEndedToken.IsCancellationRequested)
            {
                try
                {
                    // The queue is drained before each wait, so items enqueued while the consumer
                    // was busy are not left until the next ad arrives.
                    while (_adDataQueue.TryDequeue(out var item))
                        await ReportImplementationAsync(item.bleDevice, item.manufacturerSpecificAdData).ConfigureAwait(false);
                    // The wait takes the discovery token, so cancellation ends the wait with
                    // OperationCanceledException and stops the loop.
                    await _autoResetEvent.WaitAsync(_discoverEndedToken.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (_discoverEndedToken.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    _log.Warn("#BLEDiscovery:", "Caught " + ex.Message + " in BLE advertisement handling routine", ex);
                }
            }
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                // Both loops are cancelled and awaited before the token and lock are disposed, so
                // neither loop touches disposed objects. Any exception is swallowed.
                _discoverEndedToken.Cancel();
                await _monitorRoutine.ConfigureAwait(false);
                await _advertisementHandlingRoutine.ConfigureAwait(false);
                _discoverEndedToken.Dispose();

                // Clearing handlers after the loops end means no event is raised to a disposed
                // consumer.
                this.NewDeviceDiscovered = null;
                this.AidStoppedAdvertising = null;
                this.ManufacturerAdDataChanged = null;

                _fieldLock.Dispose();
            }
            catch { }
        }

        #region Responding to ADs
        private async Task ReportImplementationAsync(IBleProgrammableDevice bleDevice, IBleAdvertisingData manufacturerSpecificAdData)
        {
            bool didAdvertisementDataChange = false;
            bool isAidNewDeviceDiscoveryEvent = false;
            bool deviceWasKnownToBeOnThresholdOfBondableWindow = false;
            // Locking with the discovery token lets a pending lock wait end on disposal instead of
            // blocking the consumer loop.
            using (await _fieldLock.LockAsync(this._discoverEndedToken.Token).ConfigureAwait(false))
            {
                // Ads arriving while paused are discarded, not held for later.
                if (this._isPaused)
                    return;
                // isAidNewDeviceDiscoveryEvent is true here when the address is already tracked,
                // and later steps set it false to route the ad to NewDeviceDiscovered. An
                // untracked device with no bond and no matching manufacturer data is dropped
                // without being tracked.
                if (!(isAidNewDeviceDiscoveryEvent = _discoveredAidStatuses.TryGetValue(bleDevice.DeviceAddress, out AdvertisingDeviceTimestampAndStatus aidStatus)) && !bleDevice.BondExists && manufacturerSpecificAdData == null) //if not new and bonded and manufacturer data is null, short circuit out. We're looking for people observing bondable AIDs or exisiting AIDs in unbondable mode
                {
                    return;
                }

                AdvertisementData adData = new AdvertisementData(bleDevice, aidStatus?.BondableWindowExtendedSuccessfullyCount ?? 0, aidStatus?.LastBondableWindowExtensionTimestamp, false);
                bool thisTickIsBondableWindowExpiring = adData.IsBondableWindowExpiring;
                if (isAidNewDeviceDiscoveryEvent)
                {
                    // A change is judged against the stored ad data before it is replaced below.
                    if (!aidStatus.MostRecentAdData.AreAdvertisementsEquivalent(adData))
                        didAdvertisementDataChange = true;
                    if (aidStatus.MostRecentAdData.IsBondableWindowExpiring)
                    {
                        deviceWasKnownToBeOnThresholdOfBondableWindow = true;
                        if (manufacturerSpecificAdData == null)
                            adData.SetObservedAidLeavingBondableWindow(true);//a small optimization successfully observing the bondable window expiring (expectedly) doesnt/shouldnt trigger an early connection attempt
                    }
                }
                IAdvertisementData lastAdData = null;

                // A new address gets its status created from this ad. Otherwise the previous ad is
                // kept in lastAdData for the change event.
                if (!_discoveredAidStatuses.TryGetValue(bleDevice.DeviceAddress, out aidStatus))
                    _discoveredAidStatuses[bleDevice.DeviceAddress] = aidStatus = new AdvertisingDeviceTimestampAndStatus(adData);
                else
                {
                    lastAdData = aidStatus.MostRecentAdData;
                    aidStatus.SetMostRecentAdvertisementData(adData);
                }
                // Once IgnoreReceiverPollingInitializedFlag is set, the not-ready bit is no longer
                // checked for this entry.
                if (!adData.IsFirmwareStillInitializingReceiverDataPolling)
                {
                    //we're on the it's-actually-a-running-device-receiver-readiness path, so check if we can set the ignore bit and move on
                    if (!aidStatus.IgnoreReceiverPollingInitializedFlag)
                    {
                        aidStatus.IgnoreReceiverPollingInitializedFlag = true;
                        //if last ad data (but not thisAd) said not initialized, pass back to consumer just in case. It didn't get their event.
                        if (lastAdData != null && lastAdData.IsFirmwareStillInitializingReceiverDataPolling)
                        {
                            // Clearing this reports the device through NewDeviceDiscovered,
                            // because the consumer never saw it while it was not ready.
                            isAidNewDeviceDiscoveryEvent = false;
                        }
                    }
                }
                //!!!for now, we're letting our windows BLE API win and dont support start-advertising-not-ready-receiver stop-and-restart-adveritsing-routines
                else if (!aidStatus.IgnoreReceiverPollingInitializedFlag)
			    {
                    // Up to MaxExpectedCountOfReceiverNotReadyAds (4) not-ready ads are swallowed.
                    // The fifth one sets the ignore flag and is reported as a new device.
                    if (++aidStatus.CountOfAdsReceivedWithReceiverDataNotPopulatedBitSet > AdvertisementProgressReporter.MaxExpectedCountOfReceiverNotReadyAdsOnStartup)
                    {
                        aidStatus.IgnoreReceiverPollingInitializedFlag = true;
                        // Past the expected startup count, the device is reported as new anyway,
                        // and its receiver bit is ignored from then on.
                        isAidNewDeviceDiscoveryEvent = false;
                    }
                    else
                        return;//for now, we don't go to the next condition, we return right here
                }

                //if the last connection attempt failed, we're overriding bondable state. Wait for iPhones to stop advertising or some amount of time to elapse.
                
                if (aidStatus.FailedToConnectToAidForDiscovery)
                {
                    //if unbonded and not advertsing in bondable mode, then leave the callback and forget this aid exists to evaluate its data again
                    if (!bleDevice.BondExists && manufacturerSpecificAdData == null)
                    {
                        // Dropping both records means the next ad from this address is evaluated
                        // as if the device had never been seen.
                        this._discoveredAidStatuses.Remove(bleDevice.DeviceAddress);
                        DateTimeOffset removeToken;
                        this._unbondedAidThatAdvertisedRecently.TryRemove(bleDevice.DeviceAddress, out removeToken);
                        _log.BleDebug($"Removing {bleDevice.DeviceAddress} from tracked advertisers; connect failed and it isn't in bondable mode.");
                        return;
                    }
                    // Ads are ignored until the window passed to
                    // MarkConnectionAttemptCompletedAsync has elapsed. MinValue or an unset window
                    // does not block them.
                    if (DateTimeOffset.UtcNow < aidStatus.IgnoreAdsFromFailedConnectionAttemptUntil)
                        return;
                    // After a failed attempt, a device that is bonded or advertising matching data
                    // is offered again as a new discovery.
                    isAidNewDeviceDiscoveryEvent = false;
                }
                //if we've connected it successfully and thought it did change after the timeout elapses, pass it to the caller.
                //if we've seen changes or failed a connection recently, don't spam the change callback routine
                if (isAidNewDeviceDiscoveryEvent && !didAdvertisementDataChange && (DateTimeOffset.UtcNow - aidStatus.LastSuccessfulConnectionAttemptTimestamp < TimeSpan.FromSeconds(5)))
                    didAdvertisementDataChange = true;
                // This path covers first sightings and re-offers. Unbonded devices are stamped so
                // GetIsUnbondedAidACandidateToConnectTo returns true for them.
                if (!isAidNewDeviceDiscoveryEvent)
                {
                    if (!bleDevice.BondExists)
                        this._unbondedAidThatAdvertisedRecently[bleDevice.DeviceAddress] = DateTimeOffset.UtcNow;
                    NewDeviceDiscovered?.Invoke(this, adData);
                    return;
                }
                if (didAdvertisementDataChange)
                {
                    //checking if it's the device we're attempting to connect. Don't connect twice dummy.

                    //!Statement about windows callback procedure: The Windows BLE API filters manufacturer specific date, so if this is null, it hasn't changed
                    if (manufacturerSpecificAdData == null)
                    {
                        // A change caused by the device currently being connected to is not
                        // reported.
                        if (this._isConnectionAttemptInProgress && this._lastConnectionAttemptTarget == bleDevice.DeviceAddress)
                            return;
                        //if this device was know to be near its end of its bondable window, and the observed AD didn't show a successful exit, any other flags will be set, but still return. The iPhone or whatever other device got it to bond and is no longer advertising in this mode.
                        if (!deviceWasKnownToBeOnThresholdOfBondableWindow)
                        {
                            if (!bleDevice.BondExists)
                                _log.BleInfo($"Unbonded device {bleDevice.DeviceAddress} didn't have manufacturer ad data and wasn't observed leaving its bondable window; it will be reported lost in at most 15 seconds if it doesn't advertise with mfg data again.");
                            return; //if we didn't observe a transition out of the bondable window for an unbonding candidire, don't call the event - idea is this means that a timeout removed this AID as a BC (when the device may have just bonded with the phone, and stopped advertising in the bondable window). If we stop polling for stopped bond adverisments, we shouldn't add spurious BCs
                        }
                    }
                    else if (!bleDevice.BondExists)
                        this._unbondedAidThatAdvertisedRecently[bleDevice.DeviceAddress] = DateTimeOffset.UtcNow;
                    //At this point, the only events below the 'is new event' check, we at least know the manufacturer ad data exists, and it changed to for an expected reason.
                    //It does not mean the bondable window is open.
                    ManufacturerAdDataChanged?.Invoke(this, (adData, lastAdData));
                }
                    
            }
        }
        #endregion Responding to ADs

        /// <summary>
        /// Routine that processes time spent not scanning and connecting (accounting for scanning duration) projected into the future, and trigger aid stopped advertising events if this device was advertising within the progress reporter's responsibilty's window.
        /// </summary>
        private async Task AidAdvertisementTimeoutMaintenanceRoutine()
        {
            try
            {
                // The delay is reset to 2 s each pass. It drops to 500 ms only for a pass that
                // found a connection attempt in progress.
                TimeSpan durationToWaitBetweenLoops = TimeSpan.FromSeconds(2);
                while (!_discoverEndedToken.IsCancellationRequested)
                {
                    await Task.Delay(durationToWaitBetweenLoops, _discoverEndedToken.Token).ConfigureAwait(false);
                    durationToWaitBetweenLoops = TimeSpan.FromSeconds(2);//set back again and the connecting flag check overrides it.
                                                                         //The general idea is that we should only check data and yield a bianry yes/no that we can track all the time spent scanning and nto connecting to specifically make a determination about when an aid went out of range
                                                                         //To the extent possible, we should not shorten the time window the AID is expected to complete connecting to it before we have armed them for timeout.

                    using (await _fieldLock.LockAsync(this._discoverEndedToken.Token).ConfigureAwait(false))
                    {
                        if (_isConnectionAttemptInProgress)
                        {
                            //if connection attempt in progress, leave connecting flag and poll more frequently for the connection attempt completing
                            durationToWaitBetweenLoops = TimeSpan.FromMilliseconds(500);
                            // The continue leaves the using block and releases the lock. The loop
                            // timestamps are not advanced, so the pass is skipped while a
                            // connection attempt is in progress. Connection time is added
                            // separately when the attempt completes.
                            continue;
                        }
                        var lastProcStartTime = _lastMonitorLoopStartTimestamp;
                        _lastMonitorLoopStartTimestamp = DateTimeOffset.UtcNow;
                        // Scanning time is the wall time between loop starts minus time spent
                        // connecting. For example, loops 2 s apart with 0.5 s connecting give 1.5
                        // s. It goes negative when connecting took longer than the gap, and the
                        // negative value is still passed on rather than clamped.
                        TimeSpan scanningDuration = _lastMonitorLoopStartTimestamp - lastProcStartTime - _timeSpentConnectingSinceLastMaintenanceSweep;
                        _timeSpentConnectingSinceLastMaintenanceSweep = TimeSpan.Zero;
                        //even with negative scanning, push forward; we should always plan for the worst case. It's safe to think something timed out earlier than people might expect because the BC candidate will revive the AID for us

                        //remove reported dtimestamps that have already timed out
                        _discoveredAidStatuses.Where(x => x.Value.IsAidConsideredLost && x.Value.ScanningDurationSinceLastAdvertisementReceived > TimeSpan.FromMinutes(4)).ToList().ForEach(x => this._discoveredAidStatuses.Remove(x.Key));

                        //bond candidate collection loop without collecting a list of the bonded IDs
                        foreach (AdvertisingDeviceTimestampAndStatus aidStatus in this._discoveredAidStatuses.Values)
                        {
                            // Entries already reported lost are skipped until they are no longer
                            // considered lost, so each loss raises AidStoppedAdvertising once.
                            if (!aidStatus.IsAidConsideredLost || !aidStatus.AidHasBeenReportedAsLostAtLeastOnceSinceLastObserved)
                            {
                                //happy path, last adv was orn better before the last proc started
                                if (aidStatus.MostRecentAdData.LastAdvertisementReceivedTimestamp < lastProcStartTime)
                                    aidStatus.AddScanningDurationToTimestamps(ref scanningDuration);
                                else
                                {
                                    //this "else" condition had to be met to have triggered the ReportImplementation callback that processes this same fencepost problem. Ergo, we can trust that the event didn't
                                    //trigger advertising events during connecting windows, with the possible exception of multiple advertisers contemporaneously. There are race conditions there that might be ok if we were super careful
                                    //Strategies there could be to track a set of the observed addresses and the pass back the set that were in ad-failure-do-not-return mode rather than before circumscribing scanning duration by 
                                    //rights (before timespanning a change event with the last observation), we'd expect ad data to change when connecting, so to handle the critical section up to the point we incremented our proc start count only subtract the target device that was resetting our ads in the first place
                                    TimeSpan scanningDurationAtWeirdFencepost = this._lastMonitorLoopStartTimestamp - aidStatus.MostRecentAdData.LastAdvertisementReceivedTimestamp;
                                    //so, the premise, whew: this is the AID that was advertising, and before the ad handler ran, the connect attempt began here, and we're projecting the amount of time forward during the connection attempt
                                    //but, we need to also be sure, because of the manner in which this callback's race conditions could act, that the most recent data changes represented the connection attempt, and not being before the connection attempt began.
                                    if (aidStatus.MostRecentAdData.LastAdvertisementReceivedTimestamp < this._lastConnectionAttemptStartTimestamp)
                                        //also not, we can't capture scanning duration -overlapping- with this section of already-advertised-after-connecting-campled time because the AD data changes already moved the timestamp forwards during it.
                                        scanningDurationAtWeirdFencepost -= this._lastConnectionAttemptEndTimestamp - this._lastConnectionAttemptStartTimestamp;
                                    // Only positive remainders are added. A last ad received
                                    // during the connection window contributes nothing here.
                                    if (scanningDurationAtWeirdFencepost > TimeSpan.Zero)
                                        aidStatus.AddScanningDurationToTimestamps(ref scanningDurationAtWeirdFencepost);
                                }

                                //if the state is conisdered lost, send the lost event and mark it as reported.
                                if (aidStatus.IsAidConsideredLost)
                                {
                                    //ensure that the result structure returns that the AID has been observed as stopping advertising no more than the connect duration timeout
                                    bool didObsereveLostAdsWithinTimeoutWindow = aidStatus.ScanningDurationSinceLastAdvertisementReceived < TimeSpan.FromSeconds(15);
                                    //in theory, unless we get an AID stop advertising event immediately, the unbonded candidate priority queue will mean that unbonded candidates get some time to connect before this reset. We don't need to take proactive action within the connecting time window because we've already given the timeout promise to this AID.
                                    DateTimeOffset removeToken;
                                    this._unbondedAidThatAdvertisedRecently.TryRemove(aidStatus.DeviceAddress, out removeToken);
                                    // The reported loss time is backdated 15 s from this loop's
                                    // start. The tuple flag is true only when the silence measured
                                    // in scanning time is under 15 s.
                                    AidStoppedAdvertising?.Invoke(this, (new AdvertisementData(aidStatus.MostRecentAdData.AdvertisingDevice, aidStatus.BondableWindowExtendedSuccessfullyCount, default, excludeAdvertisingData: true, this._lastMonitorLoopStartTimestamp - TimeSpan.FromSeconds(15), !didObsereveLostAdsWithinTimeoutWindow), didObsereveLostAdsWithinTimeoutWindow));

                                    // This pairs with the check at the top of the loop so the lost
                                    // event isn't raised again for this entry on later passes.
                                    aidStatus.AidHasBeenReportedAsLostAtLeastOnceSinceLastObserved = true;
                                    //We want <must> to continute to bond the device if the user moved it away and came back premature to the device timing out.
                                }
                            }
                        }
                        //purge the last-seen unbonded AID timestamp tracker. We don't want to let this get too big, and we don't need it indefinitely because we're maintaining the no-BC-return timer to prevent frequently sending false negatives-for-fast-connecting-BCs to the app.
                        //This routine is expensive, however. It copies and evals each entry in _unbondedAidThatAdvertisedRecently. Only run it when we need to, AKA, a call to ResetState was made.
                        if (this._lastResetCallTimestamp.HasValue)
                        {
                            // This sweep runs only after a reset. It keeps entries that are still
                            // tracked or were stamped within the last 15 s.
                            List<DeviceAddress> removeAddresses = new List<DeviceAddress>(this._unbondedAidThatAdvertisedRecently.Count);
                            foreach (var timestampStruct in this._unbondedAidThatAdvertisedRecently)
                            {
                                if (!_discoveredAidStatuses.TryGetValue(timestampStruct.Key, out _) && DateTimeOffset.UtcNow - timestampStruct.Value >= TimeSpan.FromSeconds(15))
                                    removeAddresses.Add(timestampStruct.Key);
                            }
                            removeAddresses.ForEach(x =>
                            {
                                DateTimeOffset token;
                                this._unbondedAidThatAdvertisedRecently.TryRemove(x, out token);
                            });
                            // The flag is cleared once no remaining recent entry is still tracked,
                            // which stops the sweep until the next reset.
                            if (!this._unbondedAidThatAdvertisedRecently.Any(x => this._discoveredAidStatuses.ContainsKey(x.Key)))
                                this._lastResetCallTimestamp = null;
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }//normal stop
            catch (Exception ex)
            {
                // Unexpected errors end the maintenance loop after logging, and lost-device events
                // stop from then on.
                _log.Warn("#BLEDiscovery:", "Caught " + ex.Message + " in BLE discovered device maintainance routine", ex);
            }
        }

        public async Task RemoveSpecificAddressFromTrackingAndResumeAsync(DeviceAddress randomAddressToRemove)
        {
            using (await _fieldLock.LockAsync().ConfigureAwait(false))
            {
                // Removal, reset and pause are refused during a marked connection attempt, keeping
                // the tracked state in step with the attempt target.
                if (this._isConnectionAttemptInProgress)
                    throw new InvalidOperationException("Callers cannot pause or resume the reporter while a connection attempt is in progress.");
                // Removing an address that isn't tracked only resumes the reporter.
                this._discoveredAidStatuses.Remove(randomAddressToRemove);
                this._isPaused = false;
            }
        }

        /// <summary>
        /// Resets state and resumes if paused.
        /// </summary>
        public async Task ResetStateAndResumeIfPausedAsync()
        {
            using (await _fieldLock.LockAsync().ConfigureAwait(false))
            {
                if (this._isConnectionAttemptInProgress)
                    throw new InvalidOperationException("Callers cannot pause or resume the reporter while a connection attempt is in progress.");

                // Only the status map is cleared. Recent unbonded entries are trimmed later by the
                // maintenance sweep.
                this._discoveredAidStatuses.Clear();
                this._lastResetCallTimestamp = DateTimeOffset.UtcNow;
                this._isPaused = false;
            }
        }

        public async Task PauseAsync()
        {
            using (await _fieldLock.LockAsync().ConfigureAwait(false))
            {
                if (this._isConnectionAttemptInProgress)
                    throw new InvalidOperationException("Callers cannot pause or resume the reporter while a connection attempt is in progress.");
                this._isPaused = true;
            }
        }

        /// <summary>
        /// True only for addresses stamped on the unbonded paths and not yet removed by a loss,
        /// failure or sweep.
        /// </summary>
        public bool GetIsUnbondedAidACandidateToConnectTo(DeviceAddress unbondedAidAddress) => this._unbondedAidThatAdvertisedRecently.TryGetValue(unbondedAidAddress, out _);
    }
}
