/*
 * Groups the ENS-group managers for event overflow and wakeup behind one object and lets callers
 * subscribe or unsubscribe several of them in a single request. Each child manager is created on
 * first access of its property and shares this object's command, notifier, lock and logger, so all
 * commits through them are serialized by the same AsyncLock. SubscribeManyAsync and
 * UnsubscribeManyAsync add the chosen children as counters to one ENS request and commit it once;
 * the All variants pass true for every flag.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class EnsEventsManager : IEnsEventsManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private EnsEventOverflowEventManager _ensEventOverflowEventManager;
        private EnsWakeupEventManager _ensWakeupEventManager;

        public EnsEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // The command, notifier and lock are checked with ThrowIfNull; the logger is not, and
            // every use of it goes through ?. so it may be null.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        public void ResetState()
        {
            // Uses the fields, not the properties, so a child that was never accessed is skipped
            // rather than created.
            _ensEventOverflowEventManager?.ResetState();
            _ensWakeupEventManager?.ResetState();
        }

        public async Task SubscribeManyAsync(
            bool eventOverflow = false,
            bool wakeup = false)
        {
            EnsManagerSubscriptionRequest<ENSGroupEventCode> request = new EnsManagerSubscriptionRequest<ENSGroupEventCode>(SubscribeEventGroupIds.ENS, true, _subscribeCommand, _logger);
            if (eventOverflow)
            {
                _logger?.Info($"Requesting subscribe for {EventOverflow.EventCode}.");
                // Reading the property creates the child if needed; the cast reaches the counter
                // interface that the concrete manager class implements.
                request.AddSubscription((IEnsSubscriptionCounter<ENSGroupEventCode>)this.EventOverflow);
            }

            if (wakeup)
            {
                _logger?.Info($"Requesting subscribe for {Wakeup.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<ENSGroupEventCode>)this.Wakeup);
            }

            // With every flag false nothing is added, so the method returns without taking the
            // lock or committing.
            if (!request.HasAny)
                return;

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task SubscribeAllAsync()
            => await SubscribeManyAsync(
                    eventOverflow: true,
                    wakeup: true
                )
                .ConfigureAwait(false);

        public async Task UnsubscribeManyAsync(
            bool eventOverflow = false,
            bool wakeup = false)
        {
            // Same flow as SubscribeManyAsync, differing only in passing false where
            // SubscribeManyAsync passes true.
            EnsManagerSubscriptionRequest<ENSGroupEventCode> request = new EnsManagerSubscriptionRequest<ENSGroupEventCode>(SubscribeEventGroupIds.ENS, false, _subscribeCommand, _logger);
            if (eventOverflow)
            {
                _logger?.Info($"Requesting unsubscribe for {EventOverflow.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<ENSGroupEventCode>)this.EventOverflow);
            }

            if (wakeup)
            {
                _logger?.Info($"Requesting unsubscribe for {Wakeup.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<ENSGroupEventCode>)this.Wakeup);
            }

            if (!request.HasAny)
                return;

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAllAsync()
            => await UnsubscribeManyAsync(
                    eventOverflow: true,
                    wakeup: true
                )
                .ConfigureAwait(false);

        public IEnsEventOverflowEventManager EventOverflow
        {
            get
            {
                // Every child gets the same lock instance, which is what lets their single-event
                // commits and this class's batched ones exclude each other.
                return ThreadSafe.LazyInit(
                    ref _ensEventOverflowEventManager,
                    () => new EnsEventOverflowEventManager(
                        _subscribeCommand, 
                        _notifier, 
                        _lock, 
                        _logger)
                );
            }
        }

        public IEnsWakeupEventManager Wakeup
        {
            get
            {
                return ThreadSafe.LazyInit(
                    ref _ensWakeupEventManager,
                    () => new EnsWakeupEventManager(
                        _subscribeCommand, 
                        _notifier, 
                        _lock, 
                        _logger)
                );
            }
        }
    }
}
