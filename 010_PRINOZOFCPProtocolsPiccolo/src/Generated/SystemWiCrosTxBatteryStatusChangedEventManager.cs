using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Defines the behavior for a connected instance that manages the subscriptions for the SystemWiCrosTxBatteryStatusChanged event.
    /// </summary>
    public class SystemWiCrosTxBatteryStatusChangedEventManager : ISystemWiCrosTxBatteryStatusChangedEventManager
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
        /// Initializes a new instance of the <see cref="SystemWiCrosTxBatteryStatusChangedEventManager"/> class.
        /// </summary>
        /// <param name="subscribeCommand">A concrete command implementation to handle EnS subscription commands.</param>
        /// <param name="notifier">A <see cref="IPiccoloEventNotificationServiceNotifier"/> instance for subscribing for protocol events.</param>
        /// <param name="asyncLock">The asynchronous lock that should be used by all subscription managers to synchronize access to the spooling.</param>
        /// <param name="logger">For logging diagnostics.</param>
        public SystemWiCrosTxBatteryStatusChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            EventCode = SystemGroupEventCode.WiCrosTxBatteryStatusChanged;
        }
        #endregion // Constructor

        #region Methods
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // Every protocol event reaches every attached manager, so other groups and ids are
            // filtered out.
            if (notification.GroupId != PiccoloEventGroupId.System || notification.EventId != (byte)EventCode)
            {
                return;
            }

            if (notification.TryGetSysWiCrosTxBatteryStatusChangedV1Notification(out ISysWiCrosTxBatteryStatusChangedV1Notification specificNotification))
            {
                this.WiCrosTxBatteryStatusChangedReceived?.Invoke(this, specificNotification);
            }
        }

        #endregion // Methods

        #region IPiccoloEventManager Implementation
        /// <inheritdoc />
        public event EventHandler<ISysWiCrosTxBatteryStatusChangedV1Notification> WiCrosTxBatteryStatusChangedReceived;

        /// <inheritdoc />
        public int IncrementCount()
        {
            // Attach once, on zero to one, so repeated subscribers never add duplicate handlers;
            // three increments attach once and return 1, 2, 3.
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
            // previousCount carries the value before this call, letting a caller detect a
            // decrement made at zero.
            previousCount = _numSubscriptions;

            _numSubscriptions--;
            // Detach only on one to zero; a decrement from zero reaches -1 and leaves the handler
            // as it was.
            if (_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // The clamp follows the check so a surplus decrement ends at 0 and the next increment
            // reattaches at 1.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The guard avoids detaching a handler never attached when there are no subscribers.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }
        #endregion //IPiccoloEventManager Implementation

        #region ISystemWiCrosTxBatteryStatusChangedEventManager Implementation

        /// <inheritdoc />
        public SystemGroupEventCode EventCode { get; }

        /// <inheritdoc />
        public async Task SubscribeAsync()
        {
            // Create a request to subscribe.
            var request = new EnsManagerSubscriptionRequest<SystemGroupEventCode>(SubscribeEventGroupIds.System, true, _subscribeCommand, _logger);
            request.AddSubscription(this);

            // One lock is shared by all managers, so commits run one at a time; the request is
            // prepared before waiting.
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
        #endregion // ISystemWiCrosTxBatteryStatusChangedEventManager Implementation
    }
}
