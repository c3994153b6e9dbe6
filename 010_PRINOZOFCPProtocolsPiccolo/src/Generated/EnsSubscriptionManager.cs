using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Entry point for event subscriptions on one device connection. It owns one lazily created
    /// events manager per group and routes bitmap requests to the matching group. Every manager it
    /// creates shares the single lock below.
    /// </summary>
    public class EnsSubscriptionManager: IEnsSubscriptionManager, IDisposable
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        /// <summary>
        /// This one lock is handed to every group manager and, through them, to every per-event
        /// manager. Subscribe, unsubscribe and reset work across all groups therefore runs one step
        /// at a time.
        /// </summary>
        readonly AsyncLock _lock = new AsyncLock();
        private readonly IBleDeviceConnection _deviceConnection;
        private readonly ICategorizedLogger _logger;
        AfsEventsManager _afsEventsManager;
        AudioEventsManager _audioEventsManager;
        DebugEventsManager _debugEventsManager;
        DeviceEventsManager _deviceEventsManager;
        DfuEventsManager _dfuEventsManager;
        EmergencyManagementEventsManager _emergencyManagementEventsManager;
        EnsEventsManager _ensEventsManager;
        ImuEventsManager _imuEventsManager;
        LpiEventsManager _lpiEventsManager;
        MultimodalEventsManager _multimodalEventsManager;
        NfmiEventsManager _nfmiEventsManager;
        RfEventsManager _rfEventsManager;
        ReceiverEventsManager _receiverEventsManager;
        SmartRemindersEventsManager _smartRemindersEventsManager;
        SystemEventsManager _systemEventsManager;
        UserInterfaceEventsManager _userInterfaceEventsManager;
        public EnsSubscriptionManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            IDeviceConnection deviceConnection,
            ICategorizedLogger logger)
        {
            // A missing command or notifier fails here at construction. The logger is stored as
            // given and may be null.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(_notifier));
            _logger = logger;

            // Only a Bluetooth LE connection is kept. Any other connection type casts to null, so
            // no Disconnected handler is attached. In that case states are reset only by Dispose.
            _deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection)) as IBleDeviceConnection;
            if (_deviceConnection != null)
            {
                _deviceConnection.Disconnected += DeviceConnectionOnDisconnected;
            }
        }

        /// <summary>
        /// Runs on the connection's event thread whenever the link drops. It clears the
        /// subscription state of every group that has been created so far.
        /// </summary>
        private void DeviceConnectionOnDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs e)
        {
            ResetSubscriptionStates();
        }

        /// <summary>
        /// Takes the shared lock synchronously, so it waits for any subscribe or unsubscribe that
        /// currently holds it. Groups that were never accessed are still null and are skipped.
        /// Groups created later start with fresh state anyway.
        /// </summary>
        private void ResetSubscriptionStates()
        {
            using (_lock.Lock())
            {
                _afsEventsManager?.ResetState();
                _audioEventsManager?.ResetState();
                _debugEventsManager?.ResetState();
                _deviceEventsManager?.ResetState();
                _dfuEventsManager?.ResetState();
                _emergencyManagementEventsManager?.ResetState();
                _ensEventsManager?.ResetState();
                _imuEventsManager?.ResetState();
                _lpiEventsManager?.ResetState();
                _multimodalEventsManager?.ResetState();
                _nfmiEventsManager?.ResetState();
                _rfEventsManager?.ResetState();
                _receiverEventsManager?.ResetState();
                _smartRemindersEventsManager?.ResetState();
                _systemEventsManager?.ResetState();
                _userInterfaceEventsManager?.ResetState();
            }
        }

        /// <summary>
        /// The handler is removed before the final reset. After that, a disconnect no longer calls
        /// back into this instance.
        /// </summary>
        public void Dispose()
        {
            if (_deviceConnection != null)
            {
                _deviceConnection.Disconnected -= DeviceConnectionOnDisconnected;
            }
            ResetSubscriptionStates();
        }

        /// <summary>
        /// Group managers are created only on first access and stored in their fields. This is why
        /// ResetStateSubscriptionStates can find them, and why it must allow for null. Each group
        /// receives the same command, notifier, shared lock and logger.
        /// </summary>
        public IAfsEventsManager Afs =>
            ThreadSafe.LazyInit(ref _afsEventsManager, () => new AfsEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IAudioEventsManager Audio =>
            ThreadSafe.LazyInit(ref _audioEventsManager, () => new AudioEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDebugEventsManager Debug =>
            ThreadSafe.LazyInit(ref _debugEventsManager, () => new DebugEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDeviceEventsManager Device =>
            ThreadSafe.LazyInit(ref _deviceEventsManager, () => new DeviceEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDfuEventsManager Dfu =>
            ThreadSafe.LazyInit(ref _dfuEventsManager, () => new DfuEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEventsManager EmergencyManagement => 
            ThreadSafe.LazyInit(ref _emergencyManagementEventsManager, () => new EmergencyManagementEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEnsEventsManager Ens => 
            ThreadSafe.LazyInit(ref _ensEventsManager, () => new EnsEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IImuEventsManager Imu =>
            ThreadSafe.LazyInit(ref _imuEventsManager, () => new ImuEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public ILpiEventsManager Lpi =>
            ThreadSafe.LazyInit(ref _lpiEventsManager, () => new LpiEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IMultimodalEventsManager Multimodal =>
            ThreadSafe.LazyInit(ref _multimodalEventsManager, () => new MultimodalEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public INfmiEventsManager Nfmi =>
            ThreadSafe.LazyInit(ref _nfmiEventsManager, () => new NfmiEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IRfEventsManager Rf =>
            ThreadSafe.LazyInit(ref _rfEventsManager, () => new RfEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IReceiverEventsManager Receiver =>
            ThreadSafe.LazyInit(ref _receiverEventsManager, () => new ReceiverEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public ISmartRemindersEventsManager SmartReminders =>
            ThreadSafe.LazyInit(ref _smartRemindersEventsManager, () => new SmartRemindersEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// The property is named System and hides the System namespace inside this class. Code here
        /// that needs the namespace must qualify it as global::System.
        /// </summary>
        public ISystemEventsManager System =>
            ThreadSafe.LazyInit(ref _systemEventsManager, () => new SystemEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IUserInterfaceEventsManager UserInterface =>
            ThreadSafe.LazyInit(ref _userInterfaceEventsManager, () => new UserInterfaceEventsManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <summary>
        /// Bit n sits in byte n / 8 at position n % 8, counting from the least significant bit.
        /// Example: bit 10 is byte 1 with mask 1 &lt;&lt; 2, which is 0x04. An index past the end
        /// of the bitmap reads as not set and does not throw.
        /// </summary>
        static bool IsBitSet(IReadOnlyList<byte> bitmap, int bitIndex)
        {
            return (bitmap.Count > bitIndex / 8) && ((bitmap[bitIndex / 8] & (1 << (bitIndex % 8))) != 0);
        }

        /// <summary>
        /// Checks the bitmap for one group, then subscribes or unsubscribes every flagged event
        /// through a single call to that group's manager. A request fails with ArgumentException in
        /// three cases: it sets a bit the group's event code type does not define, it sets none of
        /// the events handled here, or the group has no case.
        /// </summary>
        public Task SubscribeAsync(
            bool subscribe,
            SubscribeEventGroupIds groupId,
            IReadOnlyList<byte> bitmap)
        {
            // A null or empty bitmap throws before any group manager is created or touched.
            bitmap.ThrowIfNullOrEmpty(nameof(bitmap));
            
            switch (groupId)
            {
                case SubscribeEventGroupIds.Device:
                    // This check runs before any flag is read. One unknown bit rejects the whole
                    // request, even when known bits are set as well.
                    if (EnsManagerSubscriptionRequest<DeviceGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }
                    // Each enum value is used directly as a bit index. The flags follow the
                    // parameter order of SubscribeManyAsync. A new event must be added here, to
                    // the empty check and to both calls, each time in the same position.
                    var deviceInfoSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.DeviceInfo);
                    var componentInfoSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.ComponentInfo);
                    var ioRequestSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.IORequest);
                    var ioIndicationSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.IOIndication);
                    var ioHousekeepingSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.IOHousekeeping);
                    var conditionMonitoringSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.ConditionMonitoring);
                    var betaFeaturesSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.BetaFeatures);
                    // A bitmap whose bits are all zero is rejected here. The group manager is
                    // therefore never called with every flag false.
                    if (!deviceInfoSubscribeFlag &&
                        !componentInfoSubscribeFlag &&
                        !ioRequestSubscribeFlag &&
                        !ioIndicationSubscribeFlag && 
                        !ioHousekeepingSubscribeFlag &&
                        !conditionMonitoringSubscribeFlag &&
                        !betaFeaturesSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    // Unsubscribe takes the same set of flags. Events whose flag is false are
                    // passed as false in both directions.
                    if (!subscribe)
                    {
                        return Device.UnsubscribeManyAsync(deviceInfoSubscribeFlag, componentInfoSubscribeFlag, ioRequestSubscribeFlag, ioIndicationSubscribeFlag, ioHousekeepingSubscribeFlag, conditionMonitoringSubscribeFlag, betaFeaturesSubscribeFlag);
                    }
                    else
                    {
                        return Device.SubscribeManyAsync(deviceInfoSubscribeFlag, componentInfoSubscribeFlag, ioRequestSubscribeFlag, ioIndicationSubscribeFlag, ioHousekeepingSubscribeFlag, conditionMonitoringSubscribeFlag, betaFeaturesSubscribeFlag);
                    }
                // This group has only one event, so the call goes to that event's manager directly
                // instead of a many-call.
                case SubscribeEventGroupIds.AFS:
                    if (EnsManagerSubscriptionRequest<AFSGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // The only event bit of the group must be set. Otherwise the request carries
                    // nothing to act on.
                    if (!IsBitSet(bitmap,(int)AFSGroupEventCode.FileChanged))
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Afs.FileChanged.UnsubscribeAsync();
                    }
                    else
                    {
                        return Afs.FileChanged.SubscribeAsync();
                    }
                // Like AFS, this is a single-event group handled through its one event manager.
                case SubscribeEventGroupIds.LPI:
                    if (EnsManagerSubscriptionRequest<LPIGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    if (!IsBitSet(bitmap, (int)LPIGroupEventCode.ContextChanged))
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Lpi.ContextChanged.UnsubscribeAsync();
                    }
                    else
                    {
                        return Lpi.ContextChanged.SubscribeAsync();
                    }
                // The four flags follow the order of SystemEventsManager's event properties.
                case SubscribeEventGroupIds.System:
                    if (EnsManagerSubscriptionRequest<SystemGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var deviceTimeSyncSubscribeFlag = IsBitSet(bitmap, (int)SystemGroupEventCode.DeviceTimeSyncRequest);
                    var scheduledSelfTestFailureSubscribeFlag = IsBitSet(bitmap, (int)SystemGroupEventCode.ScheduledSelfTestFailure);
                    var systemStateChangedSubscribeFlag = IsBitSet(bitmap, (int)SystemGroupEventCode.SystemStateChanged);
                    var powerStateChangedSubscribeFlag = IsBitSet(bitmap, (int)SystemGroupEventCode.PowerStateChanged);
                    if (!deviceTimeSyncSubscribeFlag && !scheduledSelfTestFailureSubscribeFlag && !systemStateChangedSubscribeFlag && !powerStateChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return System.UnsubscribeManyAsync(deviceTimeSyncSubscribeFlag, scheduledSelfTestFailureSubscribeFlag, systemStateChangedSubscribeFlag, powerStateChangedSubscribeFlag);
                    }
                    else
                    {
                        return System.SubscribeManyAsync(deviceTimeSyncSubscribeFlag, scheduledSelfTestFailureSubscribeFlag, systemStateChangedSubscribeFlag, powerStateChangedSubscribeFlag);
                    }
                // The local names differ from the UI group's IncomingUserAttributes event, even
                // though the names are alike. Each group reads only its own event code type.
                case SubscribeEventGroupIds.Audio:
                    if (EnsManagerSubscriptionRequest<AudioGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var audioContextChangedSubscribeFlag = IsBitSet(bitmap, (int)AudioGroupEventCode.AudioContextChanged);
                    var incomingUserAttributeSubscribeFlag = IsBitSet(bitmap, (int)AudioGroupEventCode.IncomingUserAttribute);
                    if (!audioContextChangedSubscribeFlag && !incomingUserAttributeSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Audio.UnsubscribeManyAsync(audioContextChangedSubscribeFlag, incomingUserAttributeSubscribeFlag);
                    }
                    else
                    {
                        return Audio.SubscribeManyAsync(audioContextChangedSubscribeFlag, incomingUserAttributeSubscribeFlag);
                    }
                case SubscribeEventGroupIds.UI:
                    if (EnsManagerSubscriptionRequest<UIGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var uiChangedSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.UIChanged);
                    var tapOccurredSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.TapOccurred);
                    var doubleTapOccurredSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.DoubleTapOccurred);
                    var buttonEventOccurredSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.ButtonEventOccurred);
                    var buttonSequenceOccurredSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.ButtonSequenceOccurred);
                    var incomingUserAttributesSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.IncomingUserAttributes);
                    var speechRequestSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.SpeechRequest);
                    if (!uiChangedSubscribeFlag &&
                        !tapOccurredSubscribeFlag &&
                        !doubleTapOccurredSubscribeFlag && 
                        !buttonEventOccurredSubscribeFlag &&
                        !buttonSequenceOccurredSubscribeFlag && 
                        !incomingUserAttributesSubscribeFlag && 
                        !speechRequestSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return UserInterface.UnsubscribeManyAsync(
                            uiChangedSubscribeFlag,
                            tapOccurredSubscribeFlag,
                            doubleTapOccurredSubscribeFlag,
                            buttonEventOccurredSubscribeFlag,
                            buttonSequenceOccurredSubscribeFlag,
                            incomingUserAttributesSubscribeFlag,
                            speechRequestSubscribeFlag);
                    }
                    else
                    {
                        return UserInterface.SubscribeManyAsync(
                            uiChangedSubscribeFlag,
                            tapOccurredSubscribeFlag,
                            doubleTapOccurredSubscribeFlag,
                            buttonEventOccurredSubscribeFlag,
                            buttonSequenceOccurredSubscribeFlag,
                            incomingUserAttributesSubscribeFlag,
                            speechRequestSubscribeFlag);
                    }
                // The subscribe call comes after the if with no else. It is reached only when
                // subscribe is true.
                case SubscribeEventGroupIds.RF:
                    if (EnsManagerSubscriptionRequest<RFGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var rfStatusSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.RFStatus);
                    var logReadySubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.LogReady);
                    var rfRxStatusSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.RFRxStatus);
                    var rfTxStatusSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.RFTxStatus);
                    var mergedLogReadySubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.MergedLogReady);
                    var batteryStateSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.BatteryState);
                    var tinnitusTherapyUpdateSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.TinnitusTherapyUpdate);
                    var tinnitusAdviceRequestSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.TinnitusAdviceRequest);
                    if (!rfStatusSubscribeFlag && 
                        !logReadySubscribeFlag &&
                        !rfRxStatusSubscribeFlag &&
                        !rfTxStatusSubscribeFlag && 
                        !mergedLogReadySubscribeFlag && 
                        !batteryStateSubscribeFlag && 
                        !tinnitusTherapyUpdateSubscribeFlag &&
                        !tinnitusAdviceRequestSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Rf.UnsubscribeManyAsync(
                            rfStatusSubscribeFlag,
                            logReadySubscribeFlag,
                            rfRxStatusSubscribeFlag,
                            rfTxStatusSubscribeFlag,
                            mergedLogReadySubscribeFlag,
                            batteryStateSubscribeFlag,
                            tinnitusTherapyUpdateSubscribeFlag,
                            tinnitusAdviceRequestSubscribeFlag);
                    }

                    return Rf.SubscribeManyAsync(
                        rfStatusSubscribeFlag,
                        logReadySubscribeFlag,
                        rfRxStatusSubscribeFlag,
                        rfTxStatusSubscribeFlag,
                        mergedLogReadySubscribeFlag,
                        batteryStateSubscribeFlag,
                        tinnitusTherapyUpdateSubscribeFlag,
                        tinnitusAdviceRequestSubscribeFlag);
                case SubscribeEventGroupIds.NFMI:
                    if (EnsManagerSubscriptionRequest<NFMIGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var nfmiStatusSubscribeFlag = IsBitSet(bitmap, (int)NFMIGroupEventCode.NFMIStatus);
                    var nfmiPhyRxDataSubscribeFlag = IsBitSet(bitmap, (int)NFMIGroupEventCode.NFMIPhyRxData);
                    if (!nfmiStatusSubscribeFlag && !nfmiPhyRxDataSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Nfmi.UnsubscribeManyAsync(nfmiStatusSubscribeFlag, nfmiPhyRxDataSubscribeFlag);
                    }
                    else
                    {
                        return Nfmi.SubscribeManyAsync(nfmiStatusSubscribeFlag, nfmiPhyRxDataSubscribeFlag);
                    }
                case SubscribeEventGroupIds.IMU:
                    if (EnsManagerSubscriptionRequest<IMUGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var imuArgumentRequestSubscribeFlag = IsBitSet(bitmap, (int)IMUGroupEventCode.ImuArgumentRequest);
                    var imuCommandRequestSubscribeFlag = IsBitSet(bitmap, (int)IMUGroupEventCode.ImuCommandRequest);
                    var imuCommunicationRequestSubscribeFlag = IsBitSet(bitmap, (int)IMUGroupEventCode.ImuCommunicationRequest);
                    if (!imuArgumentRequestSubscribeFlag && !imuCommandRequestSubscribeFlag && !imuCommunicationRequestSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Imu.UnsubscribeManyAsync(imuArgumentRequestSubscribeFlag, imuCommandRequestSubscribeFlag, imuCommunicationRequestSubscribeFlag);
                    }
                    else
                    {
                        return Imu.SubscribeManyAsync(imuArgumentRequestSubscribeFlag, imuCommandRequestSubscribeFlag, imuCommunicationRequestSubscribeFlag);
                    }
                // The RIC group id is routed to the Receiver manager.
                case SubscribeEventGroupIds.RIC:
                    if (EnsManagerSubscriptionRequest<RICGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var ricDevInfoSubscribeFlag = IsBitSet(bitmap, (int)RICGroupEventCode.RicDevInfo);
                    var ricEndReportSubscribeFlag = IsBitSet(bitmap, (int)RICGroupEventCode.RicEndReport);
                    var receiverFitNeedDetectedSubscribeFlag = IsBitSet(bitmap, (int)RICGroupEventCode.ReceiverFitNeedDetected);
                    if (!ricDevInfoSubscribeFlag && !ricEndReportSubscribeFlag && !receiverFitNeedDetectedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Receiver.UnsubscribeManyAsync(ricDevInfoSubscribeFlag, ricEndReportSubscribeFlag, receiverFitNeedDetectedSubscribeFlag);
                    }
                    else
                    {
                        return Receiver.SubscribeManyAsync(ricDevInfoSubscribeFlag, ricEndReportSubscribeFlag, receiverFitNeedDetectedSubscribeFlag);
                    }
                case SubscribeEventGroupIds.Debug:
                    if (EnsManagerSubscriptionRequest<DebugGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var consoleMessageSubscribeFlag = IsBitSet(bitmap, (int)DebugGroupEventCode.ConsoleMessage);
                    var exceptionMessageSubscribeFlag = IsBitSet(bitmap, (int)DebugGroupEventCode.ExceptionMessage);
                    if (!consoleMessageSubscribeFlag && !exceptionMessageSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Debug.UnsubscribeManyAsync(consoleMessageSubscribeFlag, exceptionMessageSubscribeFlag);
                    }
                    else
                    {
                        return Debug.SubscribeManyAsync(consoleMessageSubscribeFlag, exceptionMessageSubscribeFlag);
                    }
                case SubscribeEventGroupIds.EmergencyManagement:
                    if (EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // These locals drop the SubscribeFlag suffix but serve the same purpose as the
                    // flags in the other cases.
                    var emsSystemState = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsSystemState);
                    var emsAvailableProcessorsReport = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsAvailableProcessorsReport);
                    var emsXmitRequest = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsXmitRequest);
                    var emsBigMaafReceived = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsBigMaafReceived);

                    var emsSmallMaafReceived = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsSmallMaafReceived);

                    var emsConfigMaafReceived = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsConfigMaafReceived);

                    var emsStreamingProgress = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsStreamingProgress);

                    var emsStreamingComplete = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsStreamingComplete);

                    var emsAdaptationNeeded = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsAdaptationNeeded);

                    var emsEtBeaconLost = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsEtBeaconLost);

                    var emsEtBeaconFound = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.EmsEtBeaconFound);

                    // Only eleven events are routed here. EmsTriggerDataAvailable, which the group
                    // manager also exposes, gets no flag from this switch.
                    if (!emsSystemState && !emsAvailableProcessorsReport && !emsXmitRequest &&
                        !emsBigMaafReceived && !emsSmallMaafReceived && !emsConfigMaafReceived &&
                        !emsStreamingProgress && !emsStreamingComplete && !emsAdaptationNeeded &&
                        !emsEtBeaconLost && !emsEtBeaconFound)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return EmergencyManagement.UnsubscribeManyAsync(
                            emsSystemState, emsAvailableProcessorsReport, emsXmitRequest,
                            emsBigMaafReceived, emsSmallMaafReceived, emsConfigMaafReceived,
                            emsStreamingProgress, emsStreamingComplete, emsAdaptationNeeded,
                            emsEtBeaconLost, emsEtBeaconFound);
                    }
                    else
                    {
                        return EmergencyManagement.SubscribeManyAsync(
                            emsSystemState, emsAvailableProcessorsReport, emsXmitRequest,
                            emsBigMaafReceived, emsSmallMaafReceived, emsConfigMaafReceived,
                            emsStreamingProgress, emsStreamingComplete, emsAdaptationNeeded,
                            emsEtBeaconLost, emsEtBeaconFound);
                    }
                case SubscribeEventGroupIds.ENS:
                    if (EnsManagerSubscriptionRequest<ENSGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var streamPayloadRequestSubscribeFlag = IsBitSet(bitmap, (int)ENSGroupEventCode.StreamPayloadRequest);
                    var swUpdateSubscribeFlag = IsBitSet(bitmap, (int)ENSGroupEventCode.SwUpdate);
                    if (!streamPayloadRequestSubscribeFlag && !swUpdateSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Ens.UnsubscribeManyAsync(streamPayloadRequestSubscribeFlag, swUpdateSubscribeFlag);
                    }
                    else
                    {
                        return Ens.SubscribeManyAsync(streamPayloadRequestSubscribeFlag, swUpdateSubscribeFlag);
                    }
                case SubscribeEventGroupIds.DFU:
                    if (EnsManagerSubscriptionRequest<DFUGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var dfuProgressUpdateSubscribeFlag = IsBitSet(bitmap, (int)DFUGroupEventCode.DfuProgressUpdate);
                    var dfuComponentTransferCompleteSubscribeFlag = IsBitSet(bitmap, (int)DFUGroupEventCode.DfuComponentTransferComplete);
                    var dfuInputFileTransferCompleteSubscribeFlag = IsBitSet(bitmap, (int)DFUGroupEventCode.DfuInputFileTransferComplete);
                    if (!dfuProgressUpdateSubscribeFlag && !dfuComponentTransferCompleteSubscribeFlag && !dfuInputFileTransferCompleteSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Dfu.UnsubscribeManyAsync(
                            dfuProgressUpdateSubscribeFlag,
                            dfuComponentTransferCompleteSubscribeFlag,
                            dfuInputFileTransferCompleteSubscribeFlag);
                    }
                    else
                    {
                        return Dfu.SubscribeManyAsync(
                            dfuProgressUpdateSubscribeFlag,
                            dfuComponentTransferCompleteSubscribeFlag,
                            dfuInputFileTransferCompleteSubscribeFlag);
                    }
                case SubscribeEventGroupIds.Multimodal:
                    if (EnsManagerSubscriptionRequest<MultimodalGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var heartRateUpdateSubscribeFlag = IsBitSet(bitmap, (int)MultimodalGroupEventCode.HeartRateUpdate);
                    var temperatureUpdateSubscribeFlag = IsBitSet(bitmap, (int)MultimodalGroupEventCode.TemperatureUpdate);
                    if (!heartRateUpdateSubscribeFlag && !temperatureUpdateSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Multimodal.UnsubscribeManyAsync(heartRateUpdateSubscribeFlag, temperatureUpdateSubscribeFlag);
                    }
                    else
                    {
                        return Multimodal.SubscribeManyAsync(heartRateUpdateSubscribeFlag, temperatureUpdateSubscribeFlag);
                    }
                case SubscribeEventGroupIds.SmartReminders:
                    if (EnsManagerSubscriptionRequest<SmartRemindersGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var notifyReminderSubscribeFlag = IsBitSet(bitmap, (int)SmartRemindersGroupEventCode.NotifyReminder);
                    var getLogResponseSubscribeFlag = IsBitSet(bitmap, (int)SmartRemindersGroupEventCode.GetLogResponse);
                    if (!notifyReminderSubscribeFlag && !getLogResponseSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return SmartReminders.UnsubscribeManyAsync(notifyReminderSubscribeFlag, getLogResponseSubscribeFlag);
                    }
                    else
                    {
                        return SmartReminders.SubscribeManyAsync(notifyReminderSubscribeFlag, getLogResponseSubscribeFlag);
                    }
                // Reached for any group id without a case, including values that are defined but
                // not routed here.
                default:
                    throw new ArgumentException("An invalid group was specified.", nameof(groupId));
            }
        }
    }
}
