/*
 * Filters notifier events down to the ENS event-overflow code, parses them and raises
 * EventOverflowReceived, while a subscription count decides when its handler is on the shared
 * notifier. The handler is attached on the first IncrementCount and removed when DecrementCount
 * brings the count back to 0, or when ResetState runs with a positive count. SubscribeAsync and
 * UnsubscribeAsync each build a single-entry request for the ENS group and commit it under the
 * shared AsyncLock.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class EnsEventOverflowEventManager : IEnsEventOverflowEventManager, IEnsEventManager, IEnsSubscriptionCounter<ENSGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Never left negative: DecrementCount clamps it to 0, and ResetState sets it to 0.
        /// </summary>
        private int _numSubscriptions;

        public EnsEventOverflowEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = ENSGroupEventCode.EventOverflow;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.ENS || notification.EventId != (byte)EventCode)
                return;

            // Parsing can fail; in that case nothing is raised.
            if (notification.TryGetEnsEventOverflowV1Notification(out var parsedNotification))
            {
                // Handlers run synchronously on whichever thread the notifier raised its event on.
                EventOverflowReceived?.Invoke(this, parsedNotification);
            }
        }

        public event EventHandler<IEnsEventOverflowV1Notification> EventOverflowReceived;

        public int IncrementCount()
        {
            if (++_numSubscriptions == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;
            if (--_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // Example: a call at count 0 leaves -1 before this line; the clamp restores 0, and the
            // handler, not attached at count 0, is not touched.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
            // Skipped at count 0, when the handler is not attached.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        public ENSGroupEventCode EventCode { get; }

        public async Task SubscribeAsync()
        {
            EnsManagerSubscriptionRequest<ENSGroupEventCode> request = new EnsManagerSubscriptionRequest<ENSGroupEventCode>(SubscribeEventGroupIds.ENS, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // The request is built before the lock is taken; only CommitAsync is serialized
            // against other managers sharing the lock.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            EnsManagerSubscriptionRequest<ENSGroupEventCode> request = new EnsManagerSubscriptionRequest<ENSGroupEventCode>(SubscribeEventGroupIds.ENS, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
