/*
 * Forwards emergency-management cancel-alert notifications from a shared notifier to
 * CancelAlertReceived, and subscribes or unsubscribes that one event code. A subscription counter
 * controls the notifier handler: it is attached on the first increment, and detached when the
 * count reaches zero or on ResetState. SubscribeAsync and UnsubscribeAsync each build a one-entry
 * EnsManagerSubscriptionRequest holding this instance, then commit it under the injected
 * AsyncLock.
 */
using PRINOZO.Common.Logging;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class EmergencyManagementCancelAlertEventManager
        : IEmergencyManagementCancelAlertEventManager, IEnsEventManager, IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly Nito.AsyncEx.AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        private int _numSubscriptions;

        public EmergencyManagementCancelAlertEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            Nito.AsyncEx.AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = EmergencyManagementGroupEventCode.CancelAlert;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The shared notifier delivers every notification to this handler. Anything outside
            // the EmergencyManagement group, or with an EventId other than the byte value of
            // EventCode, is dropped here.
            if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement ||
                notification.EventId != (byte)EventCode)
            {
                return;
            }

            if (notification.TryGetEmCancelAlertV1Notification(out IEmCancelAlertV1Notification emCancelAlertV1Notification))
            {
                CancelAlertReceived?.Invoke(this, emCancelAlertV1Notification);
            }
        }

        public event System.EventHandler<IEmCancelAlertV1Notification> CancelAlertReceived;

        public int IncrementCount()
        {
            // The handler is attached only on the 0-to-1 transition, so it is registered once. A
            // second call moves the count from 1 to 2 and returns 2 without adding another
            // handler.
            if (++_numSubscriptions == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;

            // The handler is detached only on the 1-to-0 transition. Called at 0, the count goes
            // to -1 and nothing is detached. The clamp below then restores 0, so both
            // previousCount and the result are 0.
            if (--_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = System.Math.Max(0, _numSubscriptions);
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

        public EmergencyManagementGroupEventCode EventCode { get; }

        public async Task SubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>(
                SubscribeEventGroupIds.EmergencyManagement, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // The request is built outside the lock, and only the commit runs under the shared
            // AsyncLock. It therefore cannot overlap any other commit that takes the same lock.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>(
                SubscribeEventGroupIds.EmergencyManagement, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
