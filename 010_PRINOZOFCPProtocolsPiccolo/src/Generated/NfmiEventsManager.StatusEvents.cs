/*
 * Groups the NFMI StatusChanged and ControlsChanged event managers, creating each one lazily with
 * this object's command, notifier, logger and AsyncLock. SubscribeManyAsync and
 * UnsubscribeManyAsync collect the chosen managers into one NFMI request and commit it once while
 * holding the shared lock. The commit is skipped when no event was chosen. The All variants select
 * both events. ResetState forwards to each manager that already exists.
 */
using System;
using System.Threading.Tasks;
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class NfmiEventsManager : INfmiEventsManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        public NfmiEventsManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            // The logger is stored without ThrowIfNull, unlike the other three dependencies, and
            // every use of it here is null-conditional.
            _logger = logger;
        }

        public void ResetState()
        {
            // Managers whose property was never read are still null and are skipped, not created.
            _nfmiStatusChangedEventManager?.ResetState();
            _nfmiControlsChangedEventManager?.ResetState();
        }

        /// <summary>
        /// Subscribes to all subset of Nfmi's event notifications
        /// </summary>
        /// <param name="statusChanged">Subscribe to 'StatusChanged' within Nfmi</param>
        /// <param name="controlsChanged">Subscribe to 'ControlsChanged' within Nfmi</param>
        /// <returns>Asynchronous task</returns>
        public async Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false)
        {
            // Uses the NFMI group with a true flag for subscribing. The unsubscribe path builds
            // the same request with false.
            var request = new EnsManagerSubscriptionRequest<NFMIGroupEventCode>(SubscribeEventGroupIds.NFMI, true, _subscribeCommand, _logger);
            if (statusChanged)
            {
                // Reading StatusChanged creates its manager if needed, so the log line and the
                // request refer to the same instance.
                _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}.");
                // The cast works because NfmiStatusChangedEventManager implements
                // IEnsSubscriptionCounter for NFMIGroupEventCode.
                request.AddSubscription((IEnsSubscriptionCounter<NFMIGroupEventCode>)StatusChanged);
            }

            if (controlsChanged)
            {
                _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<NFMIGroupEventCode>)ControlsChanged);
            }

            // If both flags are false, the request is empty and the method returns without locking
            // or committing.
            if (!request.HasAny)
                return;

            // One lock acquisition and one commit cover every chosen event.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Subscribes to all of Nfmi's event notifications
        /// </summary>
        /// <returns>Asynchronous task</returns>
        public Task SubscribeAllAsync()
        {
            // For example, this call adds both StatusChanged and ControlsChanged to one request
            // and commits it once.
            return SubscribeManyAsync(true, true);
        }

        /// <summary>
        /// Unsubscribes to a subset of Nfmi's event notifications
        /// </summary>
        /// <param name="statusChanged">Unsubscribe to 'StatusChanged' within Nfmi</param>
        /// <param name="controlsChanged">Unsubscribe to 'ControlsChanged' within Nfmi</param>
        /// <returns>Asynchronous task</returns>
        public async Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false)
        {
            // Mirrors SubscribeManyAsync with a false flag, using the same selection and the same
            // empty-request return.
            var request = new EnsManagerSubscriptionRequest<NFMIGroupEventCode>(SubscribeEventGroupIds.NFMI, false, _subscribeCommand, _logger);
            if (statusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<NFMIGroupEventCode>)StatusChanged);
            }

            if (controlsChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<NFMIGroupEventCode>)ControlsChanged);
            }

            if (!request.HasAny)
                return;

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Unsubscribes to all of Nfmi's event notifications
        /// </summary>
        /// <returns>Asynchronous task</returns>
        public Task UnsubscribeAllAsync()
        {
            // Places both managers in one unsubscribe request.
            return UnsubscribeManyAsync(true, true);
        }

        private NfmiStatusChangedEventManager _nfmiStatusChangedEventManager;
        /// <summary>
        /// Created on first access through ThreadSafe.LazyInit and stored in the field that
        /// ResetState checks.
        /// </summary>
        public INfmiStatusChangedEventManager StatusChanged => ThreadSafe.LazyInit(ref _nfmiStatusChangedEventManager, () => new NfmiStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Returns a new manager with the same dependencies without storing it in the field.
        /// </summary>
        private NfmiStatusChangedEventManager MakeStatusChangedEventManager() => new NfmiStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger);
        private NfmiControlsChangedEventManager _nfmiControlsChangedEventManager;
        public INfmiControlsChangedEventManager ControlsChanged => ThreadSafe.LazyInit(ref _nfmiControlsChangedEventManager, () => new NfmiControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        private NfmiControlsChangedEventManager MakeControlsChangedEventManager() => new NfmiControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger);
    }
}
