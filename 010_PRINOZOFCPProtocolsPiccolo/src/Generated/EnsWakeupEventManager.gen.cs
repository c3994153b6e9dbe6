/*
 * Delivers parsed ENS wakeup notifications through WakeupReceived while at least one subscription
 * is counted. The first IncrementCount hooks OnEventReceived onto the shared notifier, and the
 * DecrementCount that brings the count to 0 unhooks it; ResetState unhooks and zeroes it if it is
 * positive. SubscribeAsync and UnsubscribeAsync each commit a one-entry ENS request under the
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
    public class EnsWakeupEventManager : IEnsWakeupEventManager, IEnsEventManager, IEnsSubscriptionCounter<ENSGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private int _numSubscriptions;

        public EnsWakeupEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            // Fixed for the instance's lifetime; it is the id matched in OnEventReceived and is
            // read by EnsEventsManager for its log lines.
            EventCode = ENSGroupEventCode.Wakeup;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // Both the group and the event id must match, since other ENS event codes, such as
            // event overflow, reach this same handler.
            if (notification.GroupId != PiccoloEventGroupId.ENS || notification.EventId != (byte)EventCode)
                return;

            if (notification.TryGetEnsWakeupV1Notification(out var parsedNotification))
            {
                WakeupReceived?.Invoke(this, parsedNotification);
            }
        }

        public event EventHandler<IEnsWakeupV1Notification> WakeupReceived;

        public int IncrementCount()
        {
            // Pre-increment means the comparison sees the new value; only the 0-to-1 step attaches
            // the handler.
            if (++_numSubscriptions == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            // Captured before decrementing, so a caller sees the count as it was, even when the
            // clamp below changes the result.
            previousCount = _numSubscriptions;
            if (--_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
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
            // The request receives this object as its only counter.
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            // Built the same way as in SubscribeAsync, but with false as the second argument.
            EnsManagerSubscriptionRequest<ENSGroupEventCode> request = new EnsManagerSubscriptionRequest<ENSGroupEventCode>(SubscribeEventGroupIds.ENS, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
