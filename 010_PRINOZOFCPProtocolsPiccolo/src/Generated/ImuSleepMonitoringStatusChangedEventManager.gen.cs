/*
 * Raises SleepMonitoringStatusChangedReceived for IMU sleep-monitoring status-changed events
 * arriving on the shared notifier, parsed into their typed form. A subscription count gates the
 * notifier handler: it is attached on the transition from 0 to 1 and detached on the transition
 * back to 0, or by ResetState when the count is positive. SubscribeAsync and UnsubscribeAsync
 * commit single-entry IMU-group requests under the AsyncLock given to the constructor.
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
    public class ImuSleepMonitoringStatusChangedEventManager : IImuSleepMonitoringStatusChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<IMUGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private int _numSubscriptions;

        public ImuSleepMonitoringStatusChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // No null checks here; ImuEventsManager checks the command, notifier and lock before
            // building this class, but a direct caller gets no such check.
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = IMUGroupEventCode.SleepMonitoringStatusChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The IMU group carries other event codes too, such as status and controls changes, so
            // the id check keeps those from reaching the parser.
            if (notification.GroupId != PiccoloEventGroupId.IMU || notification.EventId != (byte)EventCode)
                return;

            if (notification.TryGetImuSleepMonitoringStatusChangedV1Notification(out var parsedNotification))
            {
                SleepMonitoringStatusChangedReceived?.Invoke(this, parsedNotification);
            }
        }

        public event EventHandler<IImuSleepMonitoringStatusChangedV1Notification> SleepMonitoringStatusChangedReceived;

        public int IncrementCount()
        {
            if (++_numSubscriptions == 1)
            {
                // Attaching only at the first subscription avoids duplicate handlers, which would
                // raise the event once per attachment.
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;
            if (--_numSubscriptions == 0)
            {
                // Removal happens only when the count reaches exactly 0; a call made at 0 goes to
                // -1, skips this, and is clamped below.
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
            if (_numSubscriptions > 0)
            {
                // Zeroed only inside the branch, since at 0 there is no handler to remove.
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        public IMUGroupEventCode EventCode { get; }

        public async Task SubscribeAsync()
        {
            EnsManagerSubscriptionRequest<IMUGroupEventCode> request = new EnsManagerSubscriptionRequest<IMUGroupEventCode>(SubscribeEventGroupIds.IMU, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            // Same request as SubscribeAsync except for false as the second argument, committed
            // under the same lock.
            EnsManagerSubscriptionRequest<IMUGroupEventCode> request = new EnsManagerSubscriptionRequest<IMUGroupEventCode>(SubscribeEventGroupIds.IMU, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
