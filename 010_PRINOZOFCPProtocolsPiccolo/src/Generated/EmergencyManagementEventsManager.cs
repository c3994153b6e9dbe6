/*
 * Holds the emergency-management group's twelve event managers: system state, processor reports,
 * the transmit request, the three Maaf-received events, streaming progress and completion,
 * adaptation, beacon lost and found, and trigger data. None exists until its property is read; the
 * getter then builds it from the subscribe command, notifier, shared AsyncLock and logger stored
 * by the constructor. ResetState forwards a reset to each built child and ignores the rest, so the
 * set of live children depends only on which properties callers have touched.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class EmergencyManagementEventsManager : IEmergencyManagementEventsManager
    {
        /// <summary>
        /// These four dependencies are kept only to construct children; this class calls none of
        /// them itself.
        /// </summary>
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        /// <summary>
        /// The lock comes from the caller rather than being created here, so every
        /// emergency-management child ends up sharing the parent's instance.
        /// </summary>
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// One backing field per event manager, all null until the matching property is read.
        /// </summary>
        EmergencyManagementEmsSystemStateEventManager _emergencyManagementEmsSystemStateEventManager;
        EmergencyManagementEmsAvailableProcessorsReportEventManager _emergencyManagementEmsAvailableProcessorsReportEventManager;
        EmergencyManagementEmsXmitRequestEventManager _emergencyManagementEmsXmitRequestEventManager;
        EmergencyManagementEmsBigMaafReceivedEventManager _emergencyManagementEmsBigMaafReceivedEventManager;
        EmergencyManagementEmsSmallMaafReceivedEventManager _emergencyManagementEmsSmallMaafReceivedEventManager;
        EmergencyManagementEmsConfigMaafReceivedEventManager _emergencyManagementEmsConfigMaafReceivedEventManager;
        EmergencyManagementEmsStreamingProgressEventManager _emergencyManagementEmsStreamingProgressEventManager;
        EmergencyManagementEmsStreamingCompleteEventManager _emergencyManagementEmsStreamingCompleteEventManager;
        EmergencyManagementEmsAdaptationNeededEventManager _emergencyManagementEmsAdaptationNeededEventManager;
        EmergencyManagementEmsEtBeaconLostEventManager _emergencyManagementEmsEtBeaconLostEventManager;
        EmergencyManagementEmsEtBeaconFoundEventManager _emergencyManagementEmsEtBeaconFoundEventManager;
        EmergencyManagementEmsTriggerDataAvailableEventManager _emergencyManagementEmsTriggerDataAvailableEventManager;
        /// <summary>
        /// Three dependencies are null-checked; the logger is accepted as is and passed on, null
        /// included.
        /// </summary>
        public EmergencyManagementEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // Each check passes nameof of its parameter, so a failure reports subscribeCommand,
            // notifier or asyncLock as the offending name.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        /// <summary>
        /// Resets run in field declaration order; a child whose property was never read is skipped
        /// without being built.
        /// </summary>
        public void ResetState()
        {
            _emergencyManagementEmsSystemStateEventManager?.ResetState();
            _emergencyManagementEmsAvailableProcessorsReportEventManager?.ResetState();
            _emergencyManagementEmsXmitRequestEventManager?.ResetState();
            _emergencyManagementEmsBigMaafReceivedEventManager?.ResetState();
            _emergencyManagementEmsSmallMaafReceivedEventManager?.ResetState();
            _emergencyManagementEmsConfigMaafReceivedEventManager?.ResetState();
            _emergencyManagementEmsStreamingProgressEventManager?.ResetState();
            _emergencyManagementEmsStreamingCompleteEventManager?.ResetState();
            _emergencyManagementEmsAdaptationNeededEventManager?.ResetState();
            _emergencyManagementEmsEtBeaconLostEventManager?.ResetState();
            _emergencyManagementEmsEtBeaconFoundEventManager?.ResetState();
            // An event manager added to this class needs its field, its property and a line in
            // this method, or its state survives a reset.
            _emergencyManagementEmsTriggerDataAvailableEventManager?.ResetState();
        }

        /// <summary>
        /// The first read runs ThreadSafe.LazyInit with a factory that constructs the child from
        /// the four stored dependencies, and the field it fills is the one ResetState checks.
        /// </summary>
        public IEmergencyManagementEmsSystemStateEventManager EmsSystemState =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsSystemStateEventManager, () => new EmergencyManagementEmsSystemStateEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEmsAvailableProcessorsReportEventManager EmsAvailableProcessorsReport =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsAvailableProcessorsReportEventManager, () => new EmergencyManagementEmsAvailableProcessorsReportEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEmsXmitRequestEventManager EmsXmitRequest =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsXmitRequestEventManager, () => new EmergencyManagementEmsXmitRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// The big, small and config Maaf events each have their own field and child, so building
        /// or resetting one leaves the other two untouched.
        /// </summary>
        public IEmergencyManagementEmsBigMaafReceivedEventManager EmsBigMaafReceived =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsBigMaafReceivedEventManager, () => new EmergencyManagementEmsBigMaafReceivedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEmsSmallMaafReceivedEventManager EmsSmallMaafReceived =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsSmallMaafReceivedEventManager, () => new EmergencyManagementEmsSmallMaafReceivedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEmsConfigMaafReceivedEventManager EmsConfigMaafReceived =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsConfigMaafReceivedEventManager, () => new EmergencyManagementEmsConfigMaafReceivedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEmsStreamingProgressEventManager EmsStreamingProgress =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsStreamingProgressEventManager, () => new EmergencyManagementEmsStreamingProgressEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEmsStreamingCompleteEventManager EmsStreamingComplete =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsStreamingCompleteEventManager, () => new EmergencyManagementEmsStreamingCompleteEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEmsAdaptationNeededEventManager EmsAdaptationNeeded =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsAdaptationNeededEventManager, () => new EmergencyManagementEmsAdaptationNeededEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Beacon lost and beacon found are likewise separate children behind separate fields.
        /// </summary>
        public IEmergencyManagementEmsEtBeaconLostEventManager EmsEtBeaconLost =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsEtBeaconLostEventManager, () => new EmergencyManagementEmsEtBeaconLostEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IEmergencyManagementEmsEtBeaconFoundEventManager EmsEtBeaconFound =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsEtBeaconFoundEventManager, () => new EmergencyManagementEmsEtBeaconFoundEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Property names drop the EmergencyManagement prefix that each child type and field
        /// carries, for example EmsTriggerDataAvailable for
        /// EmergencyManagementEmsTriggerDataAvailableEventManager.
        /// </summary>
        public IEmergencyManagementEmsTriggerDataAvailableEventManager EmsTriggerDataAvailable =>
            ThreadSafe.LazyInit(ref _emergencyManagementEmsTriggerDataAvailableEventManager, () => new EmergencyManagementEmsTriggerDataAvailableEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
