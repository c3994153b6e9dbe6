/*
 * Counts how many subscriptions want the UserInterface group's ControlsChanged event and turns
 * matching notifications into typed events. It hooks a handler on the shared notifier only while
 * that count is above zero. IncrementCount and DecrementCount attach and detach the handler at the
 * edges between 0 and 1. SubscribeAsync and UnsubscribeAsync commit a single-entry request for the
 * UI group under the shared lock, and ResetState drops the count and the handler without sending
 * anything.
 */
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Defines the behavior for a connected instance that manages the subscriptions for the UserInterfaceControlsChanged event.
    /// </summary>
    public class UserInterfaceControlsChangedEventManager : IUserInterfaceControlsChangedEventManager
    {
        #region Fields
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        // Number of subscriptions currently active.
        private int _numSubscriptions;
        #endregion //Fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="UserInterfaceControlsChangedEventManager"/> class.
        /// </summary>
        /// <param name="subscribeCommand">A concrete command implementation to handle EnS subscription commands.</param>
        /// <param name="notifier">A <see cref="IPiccoloEventNotificationServiceNotifier"/> instance for subscribing for protocol events.</param>
        /// <param name="asyncLock">The asynchronous lock that should be used by all subscription managers to synchronize access to the spooling.</param>
        /// <param name="logger">For logging diagnostics.</param>
        public UserInterfaceControlsChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock, ICategorizedLogger logger)
        {
            // Arguments are stored without null checks, so a null notifier is not caught here and
            // fails only on the IncrementCount that first attaches the handler.
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            // OnEventReceived compares this code, cast to a byte, against each notification's
            // EventId.
            EventCode = UIGroupEventCode.ControlsChanged;
        }
        #endregion // Constructor

        #region Methods
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The handler sees whatever the notifier raises, so it first discards notifications
            // from other groups and UI notifications carrying another event ID.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // The two Try checks are independent rather than else-if, so a notification that
            // parses as both V1 and V1a raises both events, and one that parses as neither raises
            // nothing.
            if (notification.TryGetUiControlsChangedV1Notification(out IUiControlsChangedV1Notification specificNotification))
            {
                this.ControlsChangedReceived?.Invoke(this, specificNotification);
            }

            if (notification.TryGetUiControlsChangedV1aNotification(out IUiControlsChangedV1aNotification specificNotificationV1a))
            {
                this.ControlsChangedV1aReceived?.Invoke(this, specificNotificationV1a);
            }
        }

        #endregion // Methods

        #region IPiccoloEventManager Implementation
        /// <inheritdoc />
        public event EventHandler<IUiControlsChangedV1Notification> ControlsChangedReceived;

        /// <inheritdoc />
        public event EventHandler<IUiControlsChangedV1aNotification> ControlsChangedV1aReceived;

        /// <inheritdoc />
        public int IncrementCount()
        {
            // Only the step from 0 to 1 attaches the handler, so it is attached once however many
            // subscribers there are; for counts of 1, 2 and 3 only the first call attaches.
            _numSubscriptions++;
            if (_numSubscriptions == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        /// <inheritdoc />
        public int DecrementCount(out int previousCount)
        {
            // Reports the count from before this call, letting callers tell a real drop from 1 to
            // 0 apart from a call made at 0.
            previousCount = _numSubscriptions;

            _numSubscriptions--;
            // Only reaching exactly 0 detaches. Starting at 0 gives -1, which skips the detach and
            // is then clamped back to 0, so the count never stays negative.
            if (_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The guard avoids detaching a handler that was never attached; the reset is local
            // only, and no unsubscribe request is committed.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }
        #endregion //IPiccoloEventManager Implementation

        #region IUserInterfaceControlsChangedEventManager Implementation

        /// <inheritdoc />
        public UIGroupEventCode EventCode { get; }

        /// <inheritdoc />
        public async Task SubscribeAsync()
        {
            // Create a request to subscribe.
            var request = new EnsManagerSubscriptionRequest<UIGroupEventCode>(SubscribeEventGroupIds.UI, true, _subscribeCommand, _logger);
            // The request for the UI group carries only this manager, with true marking it as a
            // subscribe.
            request.AddSubscription(this);

            // Waiting for the shared AsyncLock keeps this commit from overlapping any other commit
            // that holds the same lock.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task UnsubscribeAsync()
        {
            // Create a request to unsubscribe.
            var request = new EnsManagerSubscriptionRequest<UIGroupEventCode>(SubscribeEventGroupIds.UI, false, _subscribeCommand, _logger);
            // Built with false, so the same single-entry request is committed as an unsubscribe.
            request.AddSubscription(this);

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
        #endregion // IUserInterfaceControlsChangedEventManager Implementation
    }
}
