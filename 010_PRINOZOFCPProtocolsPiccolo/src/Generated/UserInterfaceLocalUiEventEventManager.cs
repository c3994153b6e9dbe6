/*
 * Turns generic Piccolo notifications into typed LocalUiEvent notifications for
 * LocalUiEventReceived subscribers, passing on only UserInterface-group events with the
 * LocalUiEvent code. A count governs the notifier handler: it is attached when IncrementCount
 * moves the count from 0 to 1, and detached when DecrementCount brings it back to 0 or ResetState
 * clears it. The async subscribe and unsubscribe methods each commit a UI-group request that names
 * this manager inside the injected lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;
    using Nito.AsyncEx;

    public class UserInterfaceLocalUiEventEventManager : IUserInterfaceLocalUiEventEventManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private int _numSubscriptions;

        public UserInterfaceLocalUiEventEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = UIGroupEventCode.LocalUiEvent;
        }

        /// <summary>
        /// While attached, this runs for every notification the notifier raises, so the filter
        /// below discards all but one code.
        /// </summary>
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // A payload that cannot be read as this type is skipped without raising anything.
            if (notification.TryGetUiLocalUiEventV1Notification(out var specifiedNotification))
            {
                LocalUiEventReceived?.Invoke(this, specifiedNotification);
            }
        }

        public event EventHandler<IUiLocalUiEventV1Notification> LocalUiEventReceived;

        public int IncrementCount()
        {
            // Example: two calls return 1 and then 2, and the handler is attached only on the
            // first.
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

            // Keeps the count at zero when DecrementCount runs with nothing counted; the return is
            // then 0 and no detach happens.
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
            // The flag true asks for a subscription in the UI group; UnsubscribeAsync builds the
            // same request with false.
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
