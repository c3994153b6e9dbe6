/*
 * Picks FeatureCompleted events of the UserInterface group out of the shared Piccolo notification
 * stream and re-raises them, typed, through FeatureCompletedReceived. A reference count controls
 * the notifier hookup: the first IncrementCount attaches the handler, and DecrementCount reaching
 * zero or ResetState detaches it. SubscribeAsync and UnsubscribeAsync commit a UI-group request
 * naming this manager while holding the injected lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;
    using Nito.AsyncEx;

    public class UserInterfaceFeatureCompletedEventManager : IUserInterfaceFeatureCompletedEventManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Active-user count; the handler stays attached to the notifier while it is above zero.
        /// </summary>
        private int _numSubscriptions;

        public UserInterfaceFeatureCompletedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = UIGroupEventCode.FeatureCompleted;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // Other groups and other event ids are ignored; EventCode is cast to byte so it can be
            // compared with EventId.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // A payload that cannot be read as this notification type is dropped without raising
            // the event.
            if (notification.TryGetUiFeatureCompletedV1Notification(out var specifiedNotification))
            {
                FeatureCompletedReceived?.Invoke(this, specifiedNotification);
            }
        }

        public event EventHandler<IUiFeatureCompletedV1Notification> FeatureCompletedReceived;

        public int IncrementCount()
        {
            // Only the step from 0 to 1 attaches the handler, so going from 1 to 2 does not double
            // each delivery.
            if( ++_numSubscriptions == 1 )
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;
            // From 1 this detaches. From 0 the count falls to -1, which skips the detach, and the
            // clamp below puts it back to 0.
            if( --_numSubscriptions == 0 )
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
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
            // Only the commit waits for the lock, so it cannot overlap other holders of the same
            // lock instance; the request is built before waiting.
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
