using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Defines the behavior for a connected instance that manages the subscriptions for the SystemControlsChanged event.
    /// </summary>
    public class SystemControlsChangedEventManager : ISystemControlsChangedEventManager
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
        /// Initializes a new instance of the <see cref="SystemControlsChangedEventManager"/> class.
        /// </summary>
        /// <param name="subscribeCommand">A concrete command implementation to handle EnS subscription commands.</param>
        /// <param name="notifier">A <see cref="IPiccoloEventNotificationServiceNotifier"/> instance for subscribing for protocol events.</param>
        /// <param name="asyncLock">The asynchronous lock that should be used by all subscription managers to synchronize access to the spooling.</param>
        /// <param name="logger">For logging diagnostics.</param>
        public SystemControlsChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = SystemGroupEventCode.ControlsChanged;
        }
        #endregion // Constructor

        #region Methods
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The notifier raises every protocol event to every attached manager, so anything
            // outside the System group or with another event id is dropped here.
            if (notification.GroupId != PiccoloEventGroupId.System || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // A notification whose payload does not parse as this event type is ignored rather
            // than forwarded.
            if (notification.TryGetSysControlsChangedV1Notification(out ISysControlsChangedV1Notification specificNotification))
            {
                this.ControlsChangedReceived?.Invoke(this, specificNotification);
            }
        }

        #endregion // Methods

        #region IPiccoloEventManager Implementation
        /// <inheritdoc />
        public event EventHandler<ISysControlsChangedV1Notification> ControlsChangedReceived;

        /// <inheritdoc />
        public int IncrementCount()
        {
            // The handler is attached only on the transition from zero to one, so the notifier
            // never holds more than one reference to this manager however many subscribers there
            // are; for example three increments attach once and return 1, 2, 3.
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
            // previousCount reports the count before this call, so a caller can tell an actual
            // drop from a call made when the count was already zero.
            previousCount = _numSubscriptions;

            _numSubscriptions--;
            // Detach only on the step from one to zero; a decrement from zero goes to -1, skips
            // this branch and leaves the handler untouched.
            if (_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // Clamp after the detach check so a surplus decrement from zero leaves the count at 0
            // rather than -1, and the next increment still reaches 1 and reattaches.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // Guarded so a manager with no subscribers does not detach a handler it never
            // attached; afterwards the count is zero and the next increment reattaches.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }
        #endregion //IPiccoloEventManager Implementation

        #region ISystemControlsChangedEventManager Implementation

        /// <inheritdoc />
        public SystemGroupEventCode EventCode { get; }

        /// <inheritdoc />
        public async Task SubscribeAsync()
        {
            // Create a request to subscribe.
            var request = new EnsManagerSubscriptionRequest<SystemGroupEventCode>(SubscribeEventGroupIds.System, true, _subscribeCommand, _logger);
            request.AddSubscription(this);

            // All managers share one lock, so commits from any manager run one at a time; the
            // request is built outside the lock and only the commit waits.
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
        #endregion // ISystemControlsChangedEventManager Implementation
    }
}
