/*
 * Raises ControlsChangedReceived for emergency-management controls-changed notifications arriving
 * on a shared notifier, and subscribes or unsubscribes that single event code. _numSubscriptions
 * decides whether OnEventReceived is hooked to the notifier: the first increment hooks it, and a
 * decrement to zero or ResetState unhooks it. SubscribeAsync and UnsubscribeAsync differ only in
 * the boolean passed to the request they commit under the injected lock.
 */
using PRINOZO.Common.Logging;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class EmergencyManagementControlsChangedEventManager
        : IEmergencyManagementControlsChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly Nito.AsyncEx.AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The notifier handler stays attached while this count is above zero. The count is clamped
        /// so it never remains negative.
        /// </summary>
        private int _numSubscriptions;

        public EmergencyManagementControlsChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            Nito.AsyncEx.AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = EmergencyManagementGroupEventCode.ControlsChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement ||
                notification.EventId != (byte)EventCode)
            {
                return;
            }

            // A notification with the right group and event id, but whose payload fails to parse
            // as a controls-changed V1 notification, raises nothing.
            if (notification.TryGetEmControlsChangedV1Notification(out IEmControlsChangedV1Notification emControlsChangedV1Notification))
            {
                ControlsChangedReceived?.Invoke(this, emControlsChangedV1Notification);
            }
        }

        public event System.EventHandler<IEmControlsChangedV1Notification> ControlsChangedReceived;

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

            // Suppose the count is 3: previousCount becomes 3, the count drops to 2, and the
            // handler stays attached. Only the call that reaches exactly 0 unhooks it.
            if (--_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = System.Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
            // At zero the handler is not attached, so there is nothing to remove and the count is
            // already reset.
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
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            // The request is created with false, the same flag the aggregate unsubscribe path
            // uses, while SubscribeAsync passes true.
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
