/*
 * Watches the shared notifier for IMU controls-changed events and raises ControlsChangedReceived
 * with the parsed notification. Whether its handler is on the notifier follows a subscription
 * count: it is added when the count first reaches 1 and removed when the count falls back to 0 or
 * on ResetState. SubscribeAsync and UnsubscribeAsync commit a request for the IMU group holding
 * just this counter, under an AsyncLock shared with sibling managers.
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
    public class ImuControlsChangedEventManager : IImuControlsChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<IMUGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Counts overlapping subscriptions; values above 1 leave the handler attached once, not
        /// once per subscription.
        /// </summary>
        private int _numSubscriptions;

        public ImuControlsChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = IMUGroupEventCode.ControlsChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.IMU || notification.EventId != (byte)EventCode)
                return;

            // The typed result is produced only if parsing succeeds; otherwise the event is
            // dropped.
            if (notification.TryGetImuControlsChangedV1Notification(out var parsedNotification))
            {
                // A null delegate means nobody listens, and the ?. skips the call.
                ControlsChangedReceived?.Invoke(this, parsedNotification);
            }
        }

        public event EventHandler<IImuControlsChangedV1Notification> ControlsChangedReceived;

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

            // Example: count 3 gives 2 and returns 2; count 0 would give -1, which is raised back
            // to 0 here.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
            if (_numSubscriptions > 0)
            {
                // Zeroes the count as well, so a later IncrementCount starts at 1 and attaches the
                // handler again.
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        public IMUGroupEventCode EventCode { get; }

        public async Task SubscribeAsync()
        {
            EnsManagerSubscriptionRequest<IMUGroupEventCode> request = new EnsManagerSubscriptionRequest<IMUGroupEventCode>(SubscribeEventGroupIds.IMU, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // Awaited with ConfigureAwait(false), so the code after it does not resume on the
            // caller's synchronization context.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            EnsManagerSubscriptionRequest<IMUGroupEventCode> request = new EnsManagerSubscriptionRequest<IMUGroupEventCode>(SubscribeEventGroupIds.IMU, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
