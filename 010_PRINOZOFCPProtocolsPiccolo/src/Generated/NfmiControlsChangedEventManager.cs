/*
 * Forwards NFMI ControlsChanged notifications from the shared Piccolo notifier to
 * ControlsChangedReceived and counts active subscriptions. SubscribeAsync and UnsubscribeAsync
 * commit a request that holds only this object, under the AsyncLock supplied at construction.
 * NfmiEventsManager hands the same lock to its StatusChanged manager. The handler is attached when
 * the count first becomes 1 and detached when it returns to 0. ResetState clears both the handler
 * and the count locally.
 */
using System;
using Nito.AsyncEx;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class NfmiControlsChangedEventManager : INfmiControlsChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<NFMIGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// The count is changed without a lock here and depends on callers holding the shared one.
        /// It never stays negative.
        /// </summary>
        private int _numSubscriptions;

        public NfmiControlsChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = NFMIGroupEventCode.ControlsChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // Notifications for every group reach this handler. Only an NFMI notification whose
            // event id byte equals EventCode is processed.
            if (notification.GroupId != PiccoloEventGroupId.NFMI ||
                notification.EventId != (byte)EventCode)
            {
                return;
            }
            
            // A payload that cannot be read as the typed ControlsChanged form is dropped without
            // raising the event.
            if (notification.TryGetNfmiControlsChangedV1Notification(out var typedNotification))
            {
                ControlsChangedReceived?.Invoke(this, typedNotification);
            }
        }

        /// <inheritdoc />
        public event EventHandler<INfmiControlsChangedV1Notification> ControlsChangedReceived;

        /// <inheritdoc />
        public int IncrementCount()
        {
            // Attaches the handler only on the 0 to 1 step, so repeated subscriptions never add it
            // twice.
            if (++_numSubscriptions == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            // Safe since we hold the lock
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;
            // Detaches the handler only on the 1 to 0 step. If called at 0, the count drops to -1
            // with nothing detached, the clamp below restores 0, and previousCount is 0.
            if (--_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }
           
            // Prevent weirdness
            _numSubscriptions = Math.Max(0, _numSubscriptions);

            // Safe since we hold the lock
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The handler is removed only if it was attached. Handlers on ControlsChangedReceived
            // are not removed.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        /// <inheritdoc />
        public NFMIGroupEventCode EventCode { get; }

        /// <summary>
        /// Subscribes to NFMI ControlsChanged event notifications
        /// </summary>
        /// <returns>Asynchronous task</returns>
        public async System.Threading.Tasks.Task SubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<NFMIGroupEventCode>(SubscribeEventGroupIds.NFMI, true,
                _subscribeCommand, _logger);

            request.AddSubscription(this);

            // The commit is the only step under the lock, so it cannot overlap a commit from the
            // sibling StatusChanged manager, which shares the same lock.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Unsubscribes from NFMI ControlsChanged event notifications
        /// </summary>
        /// <returns>Asynchronous task</returns>
        public async System.Threading.Tasks.Task UnsubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<NFMIGroupEventCode>(SubscribeEventGroupIds.NFMI, false,
                _subscribeCommand, _logger);

            request.AddSubscription(this);

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
