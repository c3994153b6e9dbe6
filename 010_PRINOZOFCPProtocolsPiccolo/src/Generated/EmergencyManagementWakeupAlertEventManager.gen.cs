/*
 * Turns raw notifier events into typed wakeup-alert notifications for the emergency-management
 * group and counts active subscriptions. The count methods attach OnEventReceived to the shared
 * notifier when the count rises from 0 to 1 and detach it when the count returns to 0, so one
 * handler serves any number of stacked subscriptions. SubscribeAsync and UnsubscribeAsync put this
 * object into a one-entry request and commit it under the AsyncLock passed in, which other
 * managers given the same lock also take.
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
    public class EmergencyManagementWakeupAlertEventManager : IEmergencyManagementWakeupAlertEventManager, IEnsEventManager, IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private int _numSubscriptions;

        public EmergencyManagementWakeupAlertEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = EmergencyManagementGroupEventCode.WakeupAlert;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The notifier delivers every event here, so anything outside this group and event
            // code is ignored; EventCode is cast to byte to match the raw id.
            if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement || notification.EventId != (byte)EventCode)
                return;

            // A matching notification that fails to parse is dropped without raising the event.
            if (notification.TryGetEmWakeupV1Notification(out var parsedNotification))
            {
                WakeupReceived?.Invoke(this, parsedNotification);
            }
        }

        public event EventHandler<IEmWakeupV1Notification> WakeupReceived;

        public int IncrementCount()
        {
            // Example: 0 becomes 1 and the handler is attached; 1 becomes 2 and it is not attached
            // again, so each event is raised once.
            if (++_numSubscriptions == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;
            // Example: from 1 the count hits 0 and the handler is detached; from 0 it hits -1,
            // nothing is detached, and the clamp below returns 0 with previousCount 0.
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

        public EmergencyManagementGroupEventCode EventCode { get; }

        public async Task SubscribeAsync()
        {
            EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode> request = new EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>(SubscribeEventGroupIds.EmergencyManagement, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode> request = new EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>(SubscribeEventGroupIds.EmergencyManagement, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
