/*
 * Sits at the top of a tree of event managers: one lazily built manager per event group, each of
 * which lazily builds one manager per event, and all of them receive the same subscribe command,
 * notifier, logger and the single AsyncLock created here. SubscribeAsync is the entry point: it
 * turns a group id and a byte bitmap of event codes into a call on the matching group manager,
 * after refusing empty bitmaps, unknown groups, unknown bits and bitmaps with no known bit set. A
 * BLE connection's Disconnected event resets every created manager under the lock; Dispose
 * detaches that handler and performs the same reset.
 */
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
    /// IDisposable is implemented so the Disconnected handler can be detached; until Dispose runs,
    /// the connection's event keeps a reference to this manager through the handler delegate.
    /// </summary>
    public class EnsSubscriptionManager: IEnsSubscriptionManager, IDisposable
    {
        /// <summary>
        /// Handed to every group manager and, through them, to every event manager; this class
        /// never calls it directly.
        /// </summary>
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        /// <summary>
        /// The only lock in the tree is created here, and every group manager and its children
        /// receive this instance, so the reset below and anything else that takes the lock are
        /// serialized across all groups.
        /// </summary>
        readonly AsyncLock _lock = new AsyncLock();
        /// <summary>
        /// Null when the connection passed in is not an IBleDeviceConnection; in that case
        /// disconnect handling is never wired up.
        /// </summary>
        private readonly IBleDeviceConnection _deviceConnection;
        /// <summary>
        /// Stored and passed on without a null check.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Sixteen group managers, one per group handled by SubscribeAsync, each null until its
        /// property below is first read.
        /// </summary>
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
        /// <summary>
        /// Group managers are not built here but on first use; the constructor only stores the
        /// dependencies and, when it can, ties the object to the connection's lifetime.
        /// </summary>
        public EnsSubscriptionManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            IDeviceConnection deviceConnection,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(_notifier));
            _logger = logger;

            // ThrowIfNull runs before the as cast, so a null connection throws, while a connection
            // of any other type passes the check and becomes null through the cast.
            _deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection)) as IBleDeviceConnection;
            if (_deviceConnection != null)
            {
                // The handler is live as soon as the constructor returns, and Dispose is the only
                // place that removes it.
                _deviceConnection.Disconnected += DeviceConnectionOnDisconnected;
            }
        }

        /// <summary>
        /// Sender and event args are ignored: any disconnect of the watched connection resets all
        /// created managers, and the handler returns only after the lock has been taken and
        /// released.
        /// </summary>
        private void DeviceConnectionOnDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs e)
        {
            ResetSubscriptionStates();
        }

        /// <summary>
        /// Unbuilt groups are skipped rather than created, so a reset never constructs a manager;
        /// built ones stay in their fields, reset but still reachable.
        /// </summary>
        private void ResetSubscriptionStates()
        {
            // Lock() acquires the shared AsyncLock synchronously, blocking whichever thread raised
            // Disconnected or called Dispose until the lock is free, and the using block releases
            // it. Nito's AsyncLock is not reentrant, so code that already holds this lock must not
            // end up here, and nothing reached from here may take it again.
            using (_lock.Lock())
            {
                // Order follows the field declarations, and each group manager in turn forwards to
                // its own created children.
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
        /// Detaches from Disconnected before resetting, so a disconnect raised after that point no
        /// longer triggers a reset; the group managers are neither disposed nor cleared and remain
        /// reachable through the properties.
        /// </summary>
        public void Dispose()
        {
            // Same guard as the constructor: with a non-BLE connection no handler was attached, so
            // there is nothing to remove.
            if (_deviceConnection != null)
            {
                _deviceConnection.Disconnected -= DeviceConnectionOnDisconnected;
            }
            // Runs even without a BLE connection, so disposing resets whatever managers were
            // built.
            ResetSubscriptionStates();
        }

        /// <summary>
        /// Each property builds its group manager on first read through ThreadSafe.LazyInit and
        /// stores it in the field that ResetSubscriptionStates checks. None of them is read during
        /// construction. SubscribeAsync reaches the groups only through these properties, so the
        /// first accepted request for a group is what creates that group's manager.
        /// </summary>
        public IAfsEventsManager Afs =>
            ThreadSafe.LazyInit(ref _afsEventsManager, () => new AfsEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Audio group; the Audio case of SubscribeAsync forwards its two flags here.
        /// </summary>
        public IAudioEventsManager Audio =>
            ThreadSafe.LazyInit(ref _audioEventsManager, () => new AudioEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDebugEventsManager Debug =>
            ThreadSafe.LazyInit(ref _debugEventsManager, () => new DebugEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Device group, reached by the first case of SubscribeAsync with seven flags.
        /// </summary>
        public IDeviceEventsManager Device =>
            ThreadSafe.LazyInit(ref _deviceEventsManager, () => new DeviceEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDfuEventsManager Dfu =>
            ThreadSafe.LazyInit(ref _dfuEventsManager, () => new DfuEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEventsManager EmergencyManagement => 
            ThreadSafe.LazyInit(ref _emergencyManagementEventsManager, () => new EmergencyManagementEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Ens group, used by the ENS case; the property and group names differ only in letter
        /// case.
        /// </summary>
        public IEnsEventsManager Ens => 
            ThreadSafe.LazyInit(ref _ensEventsManager, () => new EnsEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IImuEventsManager Imu =>
            ThreadSafe.LazyInit(ref _imuEventsManager, () => new ImuEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Lpi group; SubscribeAsync reaches its ContextChanged event manager directly rather than
        /// through a Many call.
        /// </summary>
        public ILpiEventsManager Lpi =>
            ThreadSafe.LazyInit(ref _lpiEventsManager, () => new LpiEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IMultimodalEventsManager Multimodal =>
            ThreadSafe.LazyInit(ref _multimodalEventsManager, () => new MultimodalEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public INfmiEventsManager Nfmi =>
            ThreadSafe.LazyInit(ref _nfmiEventsManager, () => new NfmiEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public IRfEventsManager Rf =>
            ThreadSafe.LazyInit(ref _rfEventsManager, () => new RfEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Serves the RIC group id in SubscribeAsync; the property and group names differ.
        /// </summary>
        public IReceiverEventsManager Receiver =>
            ThreadSafe.LazyInit(ref _receiverEventsManager, () => new ReceiverEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        public ISmartRemindersEventsManager SmartReminders =>
            ThreadSafe.LazyInit(ref _smartRemindersEventsManager, () => new SmartRemindersEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Inside this class the simple name System binds to this property, not to the namespace,
        /// which is why the System case below can call System.SubscribeManyAsync; a namespace
        /// reference written as System.Something inside this class would need global::System
        /// instead.
        /// </summary>
        public ISystemEventsManager System =>
            ThreadSafe.LazyInit(ref _systemEventsManager, () => new SystemEventsManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Serves the UI group id in SubscribeAsync.
        /// </summary>
        public IUserInterfaceEventsManager UserInterface =>
            ThreadSafe.LazyInit(ref _userInterfaceEventsManager, () => new UserInterfaceEventsManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <summary>
        /// Bits are numbered from the least significant bit of byte 0 upward: bit n lives in byte n
        /// / 8 under mask 1 &lt;&lt; (n % 8). For n = 10 that is byte 1 with mask 0x04, so a bitmap
        /// { 0x00, 0x04 } gives true. A bit past the end of the bitmap reads as clear instead of
        /// throwing, so { 0x00 } gives false for n = 10.
        /// </summary>
        static bool IsBitSet(IReadOnlyList<byte> bitmap, int bitIndex)
        {
            // The length test comes first and && short-circuits, so the indexer is never reached
            // with a byte index past the end.
            return (bitmap.Count > bitIndex / 8) && ((bitmap[bitIndex / 8] & (1 << (bitIndex % 8))) != 0);
        }

        /// <summary>
        /// Not marked async, so every ArgumentException below reaches the caller directly, before
        /// any Task exists; only the chosen group manager's work ends up in the returned Task. That
        /// Task is returned as is, without awaiting, so its completion and any fault belong to the
        /// caller. The subscribe flag picks between the Subscribe and Unsubscribe call of the same
        /// group, with identical arguments.
        /// </summary>
        public Task SubscribeAsync(
            bool subscribe,
            SubscribeEventGroupIds groupId,
            IReadOnlyList<byte> bitmap)
        {
            // Checked before the group id is looked at, so a null or empty bitmap fails with this
            // error even when the group is unknown.
            bitmap.ThrowIfNullOrEmpty(nameof(bitmap));
            
            // Every listed group follows the same steps: refuse bits its own event code type
            // reports as invalid, read each known code with IsBitSet, refuse the request when none
            // is set, then forward. An unlisted group id falls through to default.
            switch (groupId)
            {
                case SubscribeEventGroupIds.Device:
                    // ContainsInvalidBit is parameterised with this group's code type; a true
                    // result stops the request before any flag is read, so nothing is subscribed
                    // or unsubscribed.
                    if (EnsManagerSubscriptionRequest<DeviceGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        // Every group uses these same two message texts, so a caller cannot tell
                        // from the message alone which group refused the request.
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }
                    // Each flag is the bit whose index is the numeric value of that event code,
                    // read as IsBitSet describes; a code with value 3, for example, would be read
                    // from byte 0 under mask 0x08.
                    var deviceStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.StatusChanged);
                    var deviceServiceExceptionSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.ServiceException);
                    var deviceNvmErrorSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.NvmError);
                    var deviceServiceUnavailableSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.ServiceUnavailable);
                    var deviceConnectionInactiveSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.ConnectionInactive);
                    var deviceServicesResetSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.ServicesReset);
                    var devicePiccoloKeepAliveTimeoutSubscribeFlag = IsBitSet(bitmap, (int)DeviceGroupEventCode.PiccoloKeepAliveTimeout);
                    // One set flag is enough to pass; flags that are clear are still forwarded, as
                    // false.
                    if (!deviceStatusChangedSubscribeFlag &&
                        !deviceServiceExceptionSubscribeFlag &&
                        !deviceNvmErrorSubscribeFlag &&
                        !deviceServiceUnavailableSubscribeFlag && 
                        !deviceConnectionInactiveSubscribeFlag &&
                        !deviceServicesResetSubscribeFlag &&
                        !devicePiccoloKeepAliveTimeoutSubscribeFlag)
                    {
                        // Reached only when the bitmap passed both earlier checks yet none of the
                        // seven device codes is set.
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    // Flags go to the group manager positionally, so their order here must match
                    // the parameter order of SubscribeManyAsync and UnsubscribeManyAsync; swapping
                    // two arguments would subscribe the wrong events without any error.
                    if (!subscribe)
                    {
                        // Receives exactly the same seven flags as the subscribe call, so the same
                        // bitmap sent with subscribe false requests the reverse direction for the
                        // same events.
                        return Device.UnsubscribeManyAsync(deviceStatusChangedSubscribeFlag, deviceServiceExceptionSubscribeFlag, deviceNvmErrorSubscribeFlag, deviceServiceUnavailableSubscribeFlag, deviceConnectionInactiveSubscribeFlag, deviceServicesResetSubscribeFlag, devicePiccoloKeepAliveTimeoutSubscribeFlag);
                    }
                    else
                    {
                        // Subscribing and unsubscribing share the validation above, so a request
                        // that fails it is refused in both directions.
                        return Device.SubscribeManyAsync(deviceStatusChangedSubscribeFlag, deviceServiceExceptionSubscribeFlag, deviceNvmErrorSubscribeFlag, deviceServiceUnavailableSubscribeFlag, deviceConnectionInactiveSubscribeFlag, deviceServicesResetSubscribeFlag, devicePiccoloKeepAliveTimeoutSubscribeFlag);
                    }
                // AFS and LPI each have one known code: that bit alone decides the request, and
                // the call goes straight to the single event manager's SubscribeAsync or
                // UnsubscribeAsync, with no flag list.
                case SubscribeEventGroupIds.AFS:
                    if (EnsManagerSubscriptionRequest<AFSGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // An AFS request passes only with the FileChanged bit set; anything else that
                    // got past the invalid-bit check fails here.
                    if (!IsBitSet(bitmap,(int)AFSGroupEventCode.FileChanged))
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        // Reading Afs may construct the AFS group manager, and reading FileChanged
                        // may construct its event manager, before the call runs.
                        return Afs.FileChanged.UnsubscribeAsync();
                    }
                    else
                    {
                        // Only FileChanged is consulted for AFS, so even a bitmap with more
                        // accepted bits set leads to one call for that single event.
                        return Afs.FileChanged.SubscribeAsync();
                    }
                case SubscribeEventGroupIds.LPI:
                    if (EnsManagerSubscriptionRequest<LPIGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // Same shape as AFS, keyed on ContextChanged and served by Lpi.ContextChanged.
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
                case SubscribeEventGroupIds.System:
                    if (EnsManagerSubscriptionRequest<SystemGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // Four System codes are read; any mix of them is forwarded, in this order, to
                    // the System group manager.
                    var systemStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)SystemGroupEventCode.StatusChanged);
                    var systemControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)SystemGroupEventCode.ControlsChanged);
                    var systemBatteryStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)SystemGroupEventCode.BatteryStatusChanged);
                    var systemWiCrosTxBatteryStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)SystemGroupEventCode.WiCrosTxBatteryStatusChanged);
                    if (!systemStatusChangedSubscribeFlag && !systemControlsChangedSubscribeFlag && !systemBatteryStatusChangedSubscribeFlag && !systemWiCrosTxBatteryStatusChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    // The direction is chosen after validation, so an unsubscribe request must
                    // name at least one System event, just like a subscribe request.
                    if (!subscribe)
                    {
                        return System.UnsubscribeManyAsync(systemStatusChangedSubscribeFlag, systemControlsChangedSubscribeFlag, systemBatteryStatusChangedSubscribeFlag, systemWiCrosTxBatteryStatusChangedSubscribeFlag);
                    }
                    else
                    {
                        return System.SubscribeManyAsync(systemStatusChangedSubscribeFlag, systemControlsChangedSubscribeFlag, systemBatteryStatusChangedSubscribeFlag, systemWiCrosTxBatteryStatusChangedSubscribeFlag);
                    }
                // Groups share event names such as StatusChanged; each group reads only its own
                // event code type, and its local names carry the group's prefix.
                case SubscribeEventGroupIds.Audio:
                    if (EnsManagerSubscriptionRequest<AudioGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // Two codes are read for Audio, and the same two-code pattern recurs below for
                    // NFMI, Debug, ENS, Multimodal and SmartReminders, each with its own code
                    // type.
                    var audioStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)AudioGroupEventCode.StatusChanged);
                    var audioControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)AudioGroupEventCode.ControlsChanged);
                    if (!audioStatusChangedSubscribeFlag && !audioControlsChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        // The Audio group manager gets the StatusChanged flag first and
                        // ControlsChanged second, matching the order they were read.
                        return Audio.UnsubscribeManyAsync(audioStatusChangedSubscribeFlag, audioControlsChangedSubscribeFlag);
                    }
                    else
                    {
                        return Audio.SubscribeManyAsync(audioStatusChangedSubscribeFlag, audioControlsChangedSubscribeFlag);
                    }
                case SubscribeEventGroupIds.UI:
                    if (EnsManagerSubscriptionRequest<UIGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // Seven UI codes are read and forwarded, one per argument line and in this
                    // same order, to UserInterface.
                    var uiStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.StatusChanged);
                    var uiControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.ControlsChanged);
                    var uiFeatureCompletedSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.FeatureCompleted);
                    var uiIndicatorCompletedSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.IndicatorCompleted);
                    var uiLocalUiEventSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.LocalUiEvent);
                    var uiControlStateChangedSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.ControlStateChanged);
                    var uiPvaRequestTriggeredSubscribeFlag = IsBitSet(bitmap, (int)UIGroupEventCode.PvaRequestTriggered);
                    // All seven negated UI flags must stay in this condition; leaving one out
                    // would reject a request that sets only that code.
                    if (!uiStatusChangedSubscribeFlag &&
                        !uiControlsChangedSubscribeFlag &&
                        !uiFeatureCompletedSubscribeFlag && 
                        !uiIndicatorCompletedSubscribeFlag &&
                        !uiLocalUiEventSubscribeFlag && 
                        !uiControlStateChangedSubscribeFlag && 
                        !uiPvaRequestTriggeredSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        // Both UI calls list the seven flags in identical order; keep them aligned
                        // when adding a code.
                        return UserInterface.UnsubscribeManyAsync(
                            uiStatusChangedSubscribeFlag,
                            uiControlsChangedSubscribeFlag,
                            uiFeatureCompletedSubscribeFlag,
                            uiIndicatorCompletedSubscribeFlag,
                            uiLocalUiEventSubscribeFlag,
                            uiControlStateChangedSubscribeFlag,
                            uiPvaRequestTriggeredSubscribeFlag);
                    }
                    else
                    {
                        return UserInterface.SubscribeManyAsync(
                            uiStatusChangedSubscribeFlag,
                            uiControlsChangedSubscribeFlag,
                            uiFeatureCompletedSubscribeFlag,
                            uiIndicatorCompletedSubscribeFlag,
                            uiLocalUiEventSubscribeFlag,
                            uiControlStateChangedSubscribeFlag,
                            uiPvaRequestTriggeredSubscribeFlag);
                    }
                case SubscribeEventGroupIds.RF:
                    if (EnsManagerSubscriptionRequest<RFGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // Eight RF codes; StatusChanged and ControlsChanged lead and the remaining six
                    // follow in the order used by both forwarding calls.
                    var rfStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.StatusChanged);
                    var rfControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.ControlsChanged);
                    var rfAncsPingSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.AncsPing);
                    var rfTestResultSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.TestResult);
                    var rfBlePairedDeviceListChangedSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.BlePairedDeviceListChanged);
                    var rfBroadcastDeviceListChangedSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.BroadcastDeviceListChanged);
                    var rfAuracastSourceFoundSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.AuracastSourceFound);
                    var rfAuracastStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)RFGroupEventCode.AuracastStatusChanged);
                    if (!rfStatusChangedSubscribeFlag && 
                        !rfControlsChangedSubscribeFlag &&
                        !rfAncsPingSubscribeFlag &&
                        !rfTestResultSubscribeFlag && 
                        !rfBlePairedDeviceListChangedSubscribeFlag && 
                        !rfBroadcastDeviceListChangedSubscribeFlag && 
                        !rfAuracastSourceFoundSubscribeFlag &&
                        !rfAuracastStatusChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    // The unsubscribe branch returns, so the subscribe call after it needs no else
                    // and behaves like the if/else used by the other groups.
                    if (!subscribe)
                    {
                        return Rf.UnsubscribeManyAsync(
                            rfStatusChangedSubscribeFlag,
                            rfControlsChangedSubscribeFlag,
                            rfAncsPingSubscribeFlag,
                            rfTestResultSubscribeFlag,
                            rfBlePairedDeviceListChangedSubscribeFlag,
                            rfBroadcastDeviceListChangedSubscribeFlag,
                            rfAuracastSourceFoundSubscribeFlag,
                            rfAuracastStatusChangedSubscribeFlag);
                    }

                    return Rf.SubscribeManyAsync(
                        rfStatusChangedSubscribeFlag,
                        rfControlsChangedSubscribeFlag,
                        rfAncsPingSubscribeFlag,
                        rfTestResultSubscribeFlag,
                        rfBlePairedDeviceListChangedSubscribeFlag,
                        rfBroadcastDeviceListChangedSubscribeFlag,
                        rfAuracastSourceFoundSubscribeFlag,
                        rfAuracastStatusChangedSubscribeFlag);
                case SubscribeEventGroupIds.NFMI:
                    if (EnsManagerSubscriptionRequest<NFMIGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var nfmiStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)NFMIGroupEventCode.StatusChanged);
                    var nfmiControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)NFMIGroupEventCode.ControlsChanged);
                    if (!nfmiStatusChangedSubscribeFlag && !nfmiControlsChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Nfmi.UnsubscribeManyAsync(nfmiStatusChangedSubscribeFlag, nfmiControlsChangedSubscribeFlag);
                    }
                    else
                    {
                        return Nfmi.SubscribeManyAsync(nfmiStatusChangedSubscribeFlag, nfmiControlsChangedSubscribeFlag);
                    }
                case SubscribeEventGroupIds.IMU:
                    if (EnsManagerSubscriptionRequest<IMUGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // IMU adds SleepMonitoringStatusChanged as a third flag after the usual two.
                    var imuStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)IMUGroupEventCode.StatusChanged);
                    var imuControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)IMUGroupEventCode.ControlsChanged);
                    var imuSleepMonitoringStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)IMUGroupEventCode.SleepMonitoringStatusChanged);
                    if (!imuStatusChangedSubscribeFlag && !imuControlsChangedSubscribeFlag && !imuSleepMonitoringStatusChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Imu.UnsubscribeManyAsync(imuStatusChangedSubscribeFlag, imuControlsChangedSubscribeFlag, imuSleepMonitoringStatusChangedSubscribeFlag);
                    }
                    else
                    {
                        return Imu.SubscribeManyAsync(imuStatusChangedSubscribeFlag, imuControlsChangedSubscribeFlag, imuSleepMonitoringStatusChangedSubscribeFlag);
                    }
                case SubscribeEventGroupIds.RIC:
                    if (EnsManagerSubscriptionRequest<RICGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // RIC requests are served by the Receiver property; SensorModeRequestCompleted
                    // is the third flag.
                    var ricStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)RICGroupEventCode.StatusChanged);
                    var ricControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)RICGroupEventCode.ControlsChanged);
                    var ricSensorModeRequestCompletedSubscribeFlag = IsBitSet(bitmap, (int)RICGroupEventCode.SensorModeRequestCompleted);
                    if (!ricStatusChangedSubscribeFlag && !ricControlsChangedSubscribeFlag && !ricSensorModeRequestCompletedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Receiver.UnsubscribeManyAsync(ricStatusChangedSubscribeFlag, ricControlsChangedSubscribeFlag, ricSensorModeRequestCompletedSubscribeFlag);
                    }
                    else
                    {
                        return Receiver.SubscribeManyAsync(ricStatusChangedSubscribeFlag, ricControlsChangedSubscribeFlag, ricSensorModeRequestCompletedSubscribeFlag);
                    }
                case SubscribeEventGroupIds.Debug:
                    if (EnsManagerSubscriptionRequest<DebugGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var debugStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)DebugGroupEventCode.StatusChanged);
                    var debugControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)DebugGroupEventCode.ControlsChanged);
                    // Debug reads the same StatusChanged/ControlsChanged pair as Audio, but
                    // against DebugGroupEventCode, so the bit positions come from that type.
                    if (!debugStatusChangedSubscribeFlag && !debugControlsChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Debug.UnsubscribeManyAsync(debugStatusChangedSubscribeFlag, debugControlsChangedSubscribeFlag);
                    }
                    else
                    {
                        return Debug.SubscribeManyAsync(debugStatusChangedSubscribeFlag, debugControlsChangedSubscribeFlag);
                    }
                case SubscribeEventGroupIds.EmergencyManagement:
                    if (EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // Eleven codes are read here, so the none-set condition and both forwarding
                    // calls must list all eleven in the same order.
                    var emergencyManagementStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.StatusChanged);
                    var emergencyManagementControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.ControlsChanged);
                    var emergencyManagementFallAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.FallAlert);
                    var emergencyManagementPartnerFallAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.PartnerFallAlert);

                    var emergencyManagementManualAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.ManualAlert);

                    var emergencyManagementPartnerManualAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.PartnerManualAlert);

                    var emergencyManagementCancelAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.CancelAlert);

                    var emergencyManagementPartnerCancelAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.PartnerCancelAlert);

                    var emergencyManagementWakeupAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.WakeupAlert);

                    var emergencyManagementFallPlusAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.FallPlusAlert);

                    var emergencyManagementPartnerFallPlusAlertSubscribeFlag = IsBitSet(bitmap, (int)EmergencyManagementGroupEventCode.PartnerFallPlusAlert);

                    if (!emergencyManagementStatusChangedSubscribeFlag && !emergencyManagementControlsChangedSubscribeFlag && !emergencyManagementFallAlertSubscribeFlag &&
                        !emergencyManagementPartnerFallAlertSubscribeFlag && !emergencyManagementManualAlertSubscribeFlag && !emergencyManagementPartnerManualAlertSubscribeFlag &&
                        !emergencyManagementCancelAlertSubscribeFlag && !emergencyManagementPartnerCancelAlertSubscribeFlag && !emergencyManagementWakeupAlertSubscribeFlag &&
                        !emergencyManagementFallPlusAlertSubscribeFlag && !emergencyManagementPartnerFallPlusAlertSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        // Arguments are grouped three per line in read order; the subscribe call
                        // below uses the same grouping and order.
                        return EmergencyManagement.UnsubscribeManyAsync(
                            emergencyManagementStatusChangedSubscribeFlag, emergencyManagementControlsChangedSubscribeFlag, emergencyManagementFallAlertSubscribeFlag,
                            emergencyManagementPartnerFallAlertSubscribeFlag, emergencyManagementManualAlertSubscribeFlag, emergencyManagementPartnerManualAlertSubscribeFlag,
                            emergencyManagementCancelAlertSubscribeFlag, emergencyManagementPartnerCancelAlertSubscribeFlag, emergencyManagementWakeupAlertSubscribeFlag,
                            emergencyManagementFallPlusAlertSubscribeFlag, emergencyManagementPartnerFallPlusAlertSubscribeFlag);
                    }
                    else
                    {
                        return EmergencyManagement.SubscribeManyAsync(
                            emergencyManagementStatusChangedSubscribeFlag, emergencyManagementControlsChangedSubscribeFlag, emergencyManagementFallAlertSubscribeFlag,
                            emergencyManagementPartnerFallAlertSubscribeFlag, emergencyManagementManualAlertSubscribeFlag, emergencyManagementPartnerManualAlertSubscribeFlag,
                            emergencyManagementCancelAlertSubscribeFlag, emergencyManagementPartnerCancelAlertSubscribeFlag, emergencyManagementWakeupAlertSubscribeFlag,
                            emergencyManagementFallPlusAlertSubscribeFlag, emergencyManagementPartnerFallPlusAlertSubscribeFlag);
                    }
                case SubscribeEventGroupIds.ENS:
                    if (EnsManagerSubscriptionRequest<ENSGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // The ENS group goes to the Ens property, and its two codes are EventOverflow
                    // and Wakeup rather than the StatusChanged/ControlsChanged pair most groups
                    // read.
                    var ensEventOverflowSubscribeFlag = IsBitSet(bitmap, (int)ENSGroupEventCode.EventOverflow);
                    var ensWakeupSubscribeFlag = IsBitSet(bitmap, (int)ENSGroupEventCode.Wakeup);
                    // Either code alone is enough; both clear ends in the shared no-valid-events
                    // error.
                    if (!ensEventOverflowSubscribeFlag && !ensWakeupSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Ens.UnsubscribeManyAsync(ensEventOverflowSubscribeFlag, ensWakeupSubscribeFlag);
                    }
                    else
                    {
                        return Ens.SubscribeManyAsync(ensEventOverflowSubscribeFlag, ensWakeupSubscribeFlag);
                    }
                case SubscribeEventGroupIds.DFU:
                    if (EnsManagerSubscriptionRequest<DFUGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    // DFU reads RequestCompleted as its third flag and forwards the three one per
                    // line.
                    var dfuStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)DFUGroupEventCode.StatusChanged);
                    var dfuControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)DFUGroupEventCode.ControlsChanged);
                    var dfuRequestCompletedSubscribeFlag = IsBitSet(bitmap, (int)DFUGroupEventCode.RequestCompleted);
                    if (!dfuStatusChangedSubscribeFlag && !dfuControlsChangedSubscribeFlag && !dfuRequestCompletedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Dfu.UnsubscribeManyAsync(
                            dfuStatusChangedSubscribeFlag,
                            dfuControlsChangedSubscribeFlag,
                            dfuRequestCompletedSubscribeFlag);
                    }
                    else
                    {
                        return Dfu.SubscribeManyAsync(
                            dfuStatusChangedSubscribeFlag,
                            dfuControlsChangedSubscribeFlag,
                            dfuRequestCompletedSubscribeFlag);
                    }
                case SubscribeEventGroupIds.Multimodal:
                    if (EnsManagerSubscriptionRequest<MultimodalGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var multimodalStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)MultimodalGroupEventCode.StatusChanged);
                    var multimodalControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)MultimodalGroupEventCode.ControlsChanged);
                    if (!multimodalStatusChangedSubscribeFlag && !multimodalControlsChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return Multimodal.UnsubscribeManyAsync(multimodalStatusChangedSubscribeFlag, multimodalControlsChangedSubscribeFlag);
                    }
                    else
                    {
                        return Multimodal.SubscribeManyAsync(multimodalStatusChangedSubscribeFlag, multimodalControlsChangedSubscribeFlag);
                    }
                case SubscribeEventGroupIds.SmartReminders:
                    if (EnsManagerSubscriptionRequest<SmartRemindersGroupEventCode>.ContainsInvalidBit(bitmap))
                    {
                        throw new ArgumentException("The subscription request contained an unknown bit. Ensure you have the latest version of PRINOZO.");
                    }

                    var smartRemindersStatusChangedSubscribeFlag = IsBitSet(bitmap, (int)SmartRemindersGroupEventCode.StatusChanged);
                    var smartRemindersControlsChangedSubscribeFlag = IsBitSet(bitmap, (int)SmartRemindersGroupEventCode.ControlsChanged);
                    if (!smartRemindersStatusChangedSubscribeFlag && !smartRemindersControlsChangedSubscribeFlag)
                    {
                        throw new ArgumentException("The subscription request did not contain any valid events. Check that the request was properly coded.");
                    }

                    if (!subscribe)
                    {
                        return SmartReminders.UnsubscribeManyAsync(smartRemindersStatusChangedSubscribeFlag, smartRemindersControlsChangedSubscribeFlag);
                    }
                    else
                    {
                        return SmartReminders.SubscribeManyAsync(smartRemindersStatusChangedSubscribeFlag, smartRemindersControlsChangedSubscribeFlag);
                    }
                // Any group id not listed above, including an integer cast to
                // SubscribeEventGroupIds that names no member, ends here; the bitmap has already
                // passed the empty check by then.
                default:
                    // Unlike the other errors, this one names the parameter, passing
                    // nameof(groupId) as the ArgumentException's ParamName.
                    throw new ArgumentException("An invalid group was specified.", nameof(groupId));
            }
        }
    }
}
