/*
 * Raises StatusChangedReceived with a typed notification whenever the shared Piccolo notifier
 * reports a UserInterface-group event carrying the StatusChanged code and a readable payload. The
 * handler's link to the notifier is reference counted: it is added on the first IncrementCount and
 * removed when DecrementCount returns the count to 0 or when ResetState runs with users counted.
 * Subscribing and unsubscribing each commit a UI-group request naming this manager under the
 * injected lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;
    using Nito.AsyncEx;

    public class UserInterfaceStatusChangedEventManager : IUserInterfaceStatusChangedEventManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private int _numSubscriptions;

        public UserInterfaceStatusChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = UIGroupEventCode.StatusChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // Filters by group first and then by EventCode, compared as a byte because EventId is
            // a byte.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // Handlers are called only for a payload that converts; otherwise the notification is
            // ignored.
            if (notification.TryGetUiStatusChangedV1Notification(out var specifiedNotification))
            {
                StatusChangedReceived?.Invoke(this, specifiedNotification);
            }
        }

        public event EventHandler<IUiStatusChangedV1Notification> StatusChangedReceived;

        public int IncrementCount()
        {
            // Pre-increment means the check sees the new value, so only the first caller attaches.
            if( ++_numSubscriptions == 1 )
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;
            if( --_numSubscriptions == 0 )
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // Clamps a decrement from 0, which would give -1, back to 0, so later increments still
            // attach at 1.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
            if( _numSubscriptions > 0 )
            {
                // Event handlers of StatusChangedReceived stay registered; only the notifier link
                // and the count are cleared.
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
            // The lock covers only the commit; building the request with the flag false happens
            // before waiting for it.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
