/*
 * Delivers PvaRequestTriggered events from the UserInterface group to PvaRequestTriggeredReceived
 * handlers by filtering the shared Piccolo notifier and converting each matching payload to its
 * typed form. Whether the handler is attached depends on a count that IncrementCount raises,
 * DecrementCount lowers and ResetState clears; attachment starts at 1 and ends at 0.
 * SubscribeAsync and UnsubscribeAsync commit a UI-group request for this manager while holding the
 * injected lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;
    using Nito.AsyncEx;

    public class UserInterfacePvaRequestTriggeredEventManager : IUserInterfacePvaRequestTriggeredEventManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// How many users currently need these events; never left below zero.
        /// </summary>
        private int _numSubscriptions;

        public UserInterfacePvaRequestTriggeredEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = UIGroupEventCode.PvaRequestTriggered;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // Only a notification whose group is UserInterface and whose EventId equals the byte
            // of EventCode goes on.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // A matching id whose payload does not convert is dropped without raising the event.
            if (notification.TryGetUiPvaRequestTriggeredV1Notification(out var specifiedNotification))
            {
                PvaRequestTriggeredReceived?.Invoke(this, specifiedNotification);
            }
        }

        public event EventHandler<IUiPvaRequestTriggeredV1Notification> PvaRequestTriggeredReceived;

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
            previousCount = _numSubscriptions;
            // A decrement from 3 returns 2 and keeps the handler; only reaching 0 detaches it.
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
                // Detaching and zeroing together keep the count and the attachment in step, so the
                // next IncrementCount reattaches from 0.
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
                // ConfigureAwait(false) lets the commit continue without returning to the caller's
                // synchronization context.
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
