/*
 * Groups the eleven emergency-management event managers behind one object. Each manager is created
 * on first access, and all receive the same subscribe command, notifier, lock and logger.
 * SubscribeManyAsync and UnsubscribeManyAsync turn boolean flags into a single
 * EnsManagerSubscriptionRequest for the EmergencyManagement group, add the counter of each flagged
 * manager, and commit that one request under the shared lock. The All variants set every flag.
 * ResetState clears only managers that already exist. Batch commits here take the same AsyncLock
 * as the single-event commits in managers such as CancelAlert and ControlsChanged, so they run one
 * at a time.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Keeps no subscription count of its own; each count lives in the individual manager that owns
    /// it.
    /// </summary>
    public class EmergencyManagementEventsManager : IEmergencyManagementEventsManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly Nito.AsyncEx.AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        public EmergencyManagementEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            Nito.AsyncEx.AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // The command, notifier and lock go through ThrowIfNull, but the logger is stored as
            // given. That is why every log call here uses ?. and why a null logger is also passed
            // on to each manager.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        /// <summary>
        /// Reads the backing fields instead of the properties, so resetting never creates a manager
        /// that was never used. A null field means that manager never existed and never attached a
        /// handler, so skipping it loses nothing.
        /// </summary>
        public void ResetState()
        {
            _emergencyManagementStatusChangedEventManager?.ResetState();
            _emergencyManagementControlsChangedEventManager?.ResetState();
            _emergencyManagementFallAlertEventManager?.ResetState();
            _emergencyManagementPartnerFallAlertEventManager?.ResetState();
            _emergencyManagementManualAlertEventManager?.ResetState();
            _emergencyManagementPartnerManualAlertEventManager?.ResetState();
            _emergencyManagementCancelAlertEventManager?.ResetState();
            _emergencyManagementPartnerCancelAlertEventManager?.ResetState();
            _emergencyManagementWakeupAlertEventManager?.ResetState();
            _emergencyManagementFallPlusAlertEventManager?.ResetState();
            _emergencyManagementPartnerFallPlusAlertEventManager?.ResetState();
        }

        public async Task SubscribeManyAsync(
            bool statusChanged = false,
            bool controlsChanged = false,
            bool fallAlert = false,
            bool partnerFallAlert = false,
            bool manualAlert = false,
            bool partnerManualAlert = false,
            bool cancelAlert = false,
            bool partnerCancelAlert = false,
            bool wakeupAlert = false,
            bool fallPlusAlert = false,
            bool partnerFallPlusAlert = false)
        {
            // Built with true, the value the single managers' SubscribeAsync also passes. The
            // request collects every flagged manager, so the whole selection is sent in one
            // commit.
            var request = new EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>(
                SubscribeEventGroupIds.EmergencyManagement, true, _subscribeCommand, _logger);

            if (statusChanged)
            {
                // Reading the property creates the manager if it does not exist yet, before it is
                // logged and added.
                _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}.");
                // The explicit cast to IEnsSubscriptionCounter is checked at run time. The
                // cancel-alert and controls-changed manager classes implement that interface
                // alongside their public one, and the request is given the counter view.
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)StatusChanged);
            }
            if (controlsChanged)
            {
                _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)ControlsChanged);
            }
            if (fallAlert)
            {
                _logger?.Info($"Requesting subscribe for {FallAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)FallAlert);
            }
            if (partnerFallAlert)
            {
                _logger?.Info($"Requesting subscribe for {PartnerFallAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)PartnerFallAlert);
            }
            if (manualAlert)
            {
                _logger?.Info($"Requesting subscribe for {ManualAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)ManualAlert);
            }
            if (partnerManualAlert)
            {
                _logger?.Info($"Requesting subscribe for {PartnerManualAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)PartnerManualAlert);
            }
            // For example, SubscribeManyAsync(fallAlert: true, cancelAlert: true) logs two lines,
            // adds two counters and makes a single CommitAsync call.
            if (cancelAlert)
            {
                _logger?.Info($"Requesting subscribe for {CancelAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)CancelAlert);
            }
            if (partnerCancelAlert)
            {
                _logger?.Info($"Requesting subscribe for {PartnerCancelAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)PartnerCancelAlert);
            }
            if (wakeupAlert)
            {
                _logger?.Info($"Requesting subscribe for {WakeupAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)WakeupAlert);
            }
            if (fallPlusAlert)
            {
                _logger?.Info($"Requesting subscribe for {FallPlusAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)FallPlusAlert);
            }
            if (partnerFallPlusAlert)
            {
                _logger?.Info($"Requesting subscribe for {PartnerFallPlusAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)PartnerFallPlusAlert);
            }

            // With every flag false, the method returns before taking the lock, so a call with all
            // defaults commits nothing and creates no manager.
            if (!request.HasAny)
            {
                return;
            }

            // Only the commit is serialized. Because the lock is shared, this batch cannot overlap
            // a commit from any manager created by this class.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets all eleven flags. Every manager not yet created is created, and every event code
        /// goes out in one subscribe request.
        /// </summary>
        public Task SubscribeAllAsync()
            => SubscribeManyAsync(
                statusChanged: true,
                controlsChanged: true,
                fallAlert: true,
                partnerFallAlert: true,
                manualAlert: true,
                partnerManualAlert: true,
                cancelAlert: true,
                partnerCancelAlert: true,
                wakeupAlert: true,
                fallPlusAlert: true,
                partnerFallPlusAlert: true);

        public async Task UnsubscribeManyAsync(
            bool statusChanged = false,
            bool controlsChanged = false,
            bool fallAlert = false,
            bool partnerFallAlert = false,
            bool manualAlert = false,
            bool partnerManualAlert = false,
            bool cancelAlert = false,
            bool partnerCancelAlert = false,
            bool wakeupAlert = false,
            bool fallPlusAlert = false,
            bool partnerFallPlusAlert = false)
        {
            // Built with false, the same value the single managers' UnsubscribeAsync passes.
            // Selecting a flag creates that manager even if it was never subscribed, and its
            // counter is still added to the request.
            var request = new EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>(
                SubscribeEventGroupIds.EmergencyManagement, false, _subscribeCommand, _logger);

            if (statusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)StatusChanged);
            }
            if (controlsChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)ControlsChanged);
            }
            if (fallAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {FallAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)FallAlert);
            }
            if (partnerFallAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {PartnerFallAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)PartnerFallAlert);
            }
            if (manualAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {ManualAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)ManualAlert);
            }
            if (partnerManualAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {PartnerManualAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)PartnerManualAlert);
            }
            if (cancelAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {CancelAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)CancelAlert);
            }
            if (partnerCancelAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {PartnerCancelAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)PartnerCancelAlert);
            }
            if (wakeupAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {WakeupAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)WakeupAlert);
            }
            if (fallPlusAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {FallPlusAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)FallPlusAlert);
            }
            if (partnerFallPlusAlert)
            {
                _logger?.Info($"Requesting unsubscribe for {PartnerFallPlusAlert.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>)PartnerFallPlusAlert);
            }

            // Returns without taking the lock when no flag is set.
            if (!request.HasAny)
            {
                return;
            }

            // The commit shares the lock with subscribe batches and single-manager commits, so a
            // subscribe and an unsubscribe cannot commit at the same time.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Unsubscribes all eleven event codes in one commit, first creating any manager that did
        /// not exist yet.
        /// </summary>
        public Task UnsubscribeAllAsync()
            => UnsubscribeManyAsync(
                statusChanged: true,
                controlsChanged: true,
                fallAlert: true,
                partnerFallAlert: true,
                manualAlert: true,
                partnerManualAlert: true,
                cancelAlert: true,
                partnerCancelAlert: true,
                wakeupAlert: true,
                fallPlusAlert: true,
                partnerFallPlusAlert: true);

        /// <summary>
        /// Stays null until StatusChanged is first read; ResetState reads this field directly.
        /// </summary>
        private EmergencyManagementStatusChangedEventManager _emergencyManagementStatusChangedEventManager;
        /// <summary>
        /// Created on first access by passing the backing field by ref to ThreadSafe.LazyInit with
        /// a factory. The new manager receives the same command, notifier, lock and logger as every
        /// other manager here, so all of them hook one notifier and each one's handler sees every
        /// notification.
        /// </summary>
        public IEmergencyManagementStatusChangedEventManager StatusChanged =>
            ThreadSafe.LazyInit(ref _emergencyManagementStatusChangedEventManager, () =>
                new EmergencyManagementStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementControlsChangedEventManager _emergencyManagementControlsChangedEventManager;
        public IEmergencyManagementControlsChangedEventManager ControlsChanged =>
            ThreadSafe.LazyInit(ref _emergencyManagementControlsChangedEventManager, () =>
                new EmergencyManagementControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementFallAlertEventManager _emergencyManagementFallAlertEventManager;
        public IEmergencyManagementFallAlertEventManager FallAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementFallAlertEventManager, () =>
                new EmergencyManagementFallAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementPartnerFallAlertEventManager _emergencyManagementPartnerFallAlertEventManager;
        public IEmergencyManagementPartnerFallAlertEventManager PartnerFallAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementPartnerFallAlertEventManager, () =>
                new EmergencyManagementPartnerFallAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementManualAlertEventManager _emergencyManagementManualAlertEventManager;
        public IEmergencyManagementManualAlertEventManager ManualAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementManualAlertEventManager, () =>
                new EmergencyManagementManualAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementPartnerManualAlertEventManager _emergencyManagementPartnerManualAlertEventManager;
        public IEmergencyManagementPartnerManualAlertEventManager PartnerManualAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementPartnerManualAlertEventManager, () =>
                new EmergencyManagementPartnerManualAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementCancelAlertEventManager _emergencyManagementCancelAlertEventManager;
        /// <summary>
        /// The instance created here is an EmergencyManagementCancelAlertEventManager. It filters
        /// notifications by the CancelAlert code and keeps its own subscription count, which
        /// ResetState clears through this backing field.
        /// </summary>
        public IEmergencyManagementCancelAlertEventManager CancelAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementCancelAlertEventManager, () =>
                new EmergencyManagementCancelAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementPartnerCancelAlertEventManager _emergencyManagementPartnerCancelAlertEventManager;
        public IEmergencyManagementPartnerCancelAlertEventManager PartnerCancelAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementPartnerCancelAlertEventManager, () =>
                new EmergencyManagementPartnerCancelAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementWakeupAlertEventManager _emergencyManagementWakeupAlertEventManager;
        public IEmergencyManagementWakeupAlertEventManager WakeupAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementWakeupAlertEventManager, () =>
                new EmergencyManagementWakeupAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementFallPlusAlertEventManager _emergencyManagementFallPlusAlertEventManager;
        public IEmergencyManagementFallPlusAlertEventManager FallPlusAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementFallPlusAlertEventManager, () =>
                new EmergencyManagementFallPlusAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));

        private EmergencyManagementPartnerFallPlusAlertEventManager _emergencyManagementPartnerFallPlusAlertEventManager;
        /// <summary>
        /// The last of the eleven lazily created managers; it is covered by both All methods and by
        /// ResetState like the rest.
        /// </summary>
        public IEmergencyManagementPartnerFallPlusAlertEventManager PartnerFallPlusAlert =>
            ThreadSafe.LazyInit(ref _emergencyManagementPartnerFallPlusAlertEventManager, () =>
                new EmergencyManagementPartnerFallPlusAlertEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
