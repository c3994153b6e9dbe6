/*
 * Listens to the shared Piccolo notifier for UserInterface-group events carrying the
 * IndicatorCompleted code and forwards each readable one as a typed IndicatorCompletedReceived
 * event. Attachment to the notifier follows a use count: IncrementCount hooks the handler on the
 * first use, DecrementCount unhooks it when the count returns to zero, and ResetState unhooks it
 * and zeroes the count. SubscribeAsync and UnsubscribeAsync send a UI-group request for this
 * manager under the injected lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;
    using Nito.AsyncEx;

    public class UserInterfaceIndicatorCompletedEventManager : IUserInterfaceIndicatorCompletedEventManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Use count; at zero OnEventReceived is not attached to the notifier.
        /// </summary>
        private int _numSubscriptions;

        public UserInterfaceIndicatorCompletedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = UIGroupEventCode.IndicatorCompleted;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // Both checks must pass: the group must be UserInterface and EventId must equal the
            // byte value of EventCode.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // Forwarding happens only when the payload parses as an indicator-completed
            // notification; handlers receive this manager as sender.
            if (notification.TryGetUiIndicatorCompletedV1Notification(out var specifiedNotification))
            {
                IndicatorCompletedReceived?.Invoke(this, specifiedNotification);
            }
        }

        public event EventHandler<IUiIndicatorCompletedV1Notification> IndicatorCompletedReceived;

        public int IncrementCount()
        {
            if( ++_numSubscriptions == 1 )
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            // previousCount holds the value before the step; for example, 2 gives previousCount 2
            // and a return of 1, with the handler still attached.
            previousCount = _numSubscriptions;
            if( --_numSubscriptions == 0 )
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
            // Nothing happens at zero, so a reset without earlier increments leaves the notifier
            // untouched.
            if( _numSubscriptions > 0 )
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        public UIGroupEventCode EventCode { get; }

        public async Task SubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<UIGroupEventCode>(SubscribeEventGroupIds.UI, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<UIGroupEventCode>(SubscribeEventGroupIds.UI, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
