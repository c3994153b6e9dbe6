using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Defines the behavior for a connected instance that manages the subscriptions for the SystemStatusChanged event.
    /// </summary>
    public class SystemStatusChangedEventManager : ISystemStatusChangedEventManager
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
        /// Initializes a new instance of the <see cref="SystemStatusChangedEventManager"/> class.
        /// </summary>
        /// <param name="subscribeCommand">A concrete command implementation to handle EnS subscription commands.</param>
        /// <param name="notifier">A <see cref="IPiccoloEventNotificationServiceNotifier"/> instance for subscribing for protocol events.</param>
        /// <param name="asyncLock">The asynchronous lock that should be used by all subscription managers to synchronize access to the spooling.</param>
        /// <param name="logger">For logging diagnostics.</param>
        public SystemStatusChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = SystemGroupEventCode.StatusChanged;
        }
        #endregion // Constructor

        #region Methods
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // Every manager receives every protocol event, so other groups and event ids are
            // dropped here.
            if (notification.GroupId != PiccoloEventGroupId.System || notification.EventId != (byte)EventCode)
            {
                return;
            }

            if (notification.TryGetSysStatusChangedV1Notification(out ISysStatusChangedV1Notification specificNotification))
            {
                this.StatusChangedReceived?.Invoke(this, specificNotification);
            }
        }

        #endregion // Methods

        #region IPiccoloEventManager Implementation
        /// <inheritdoc />
        public event EventHandler<ISysStatusChangedV1Notification> StatusChangedReceived;

        /// <inheritdoc />
        public int IncrementCount()
        {
            // The handler is attached once, on the move from zero to one; for example three
            // increments attach once and return 1, 2, 3.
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
            // previousCount is the value before the decrement, so a caller can see whether the
            // count was already zero.
            previousCount = _numSubscriptions;

            _numSubscriptions--;
            // Detach only when one subscriber becomes zero; a decrement from zero goes to -1 and
            // skips this.
            if (_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // Clamped after the check so an extra decrement leaves 0, and the next increment
            // reattaches at 1.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // Only detach when a handler is attached; the count is zero afterwards either way.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }
        #endregion //IPiccoloEventManager Implementation

        #region ISystemStatusChangedEventManager Implementation

        /// <inheritdoc />
        public SystemGroupEventCode EventCode { get; }

        /// <inheritdoc />
        public async Task SubscribeAsync()
        {
            // Create a request to subscribe.
            var request = new EnsManagerSubscriptionRequest<SystemGroupEventCode>(SubscribeEventGroupIds.System, true, _subscribeCommand, _logger);
            request.AddSubscription(this);

            // The lock is shared by all managers so commits never overlap; only the commit runs
            // under it.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task UnsubscribeAsync()
        {
            // Create a request to unsubscribe.
            var request = new EnsManagerSubscriptionRequest<SystemGroupEventCode>(SubscribeEventGroupIds.System, false, _subscribeCommand, _logger);
            request.AddSubscription(this);

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
        #endregion // ISystemStatusChangedEventManager Implementation
    }
}
