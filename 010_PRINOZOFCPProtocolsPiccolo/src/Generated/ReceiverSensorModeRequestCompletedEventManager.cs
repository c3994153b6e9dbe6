using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Event manager for Sensor Mode Request Completed event.
    /// </summary>
    /// <seealso cref="IEnsEventManager"/>
    /// <seealso cref="IReceiverSensorModeRequestCompletedEventManager"/>
    /// <seealso cref="IEnsSubscriptionCounter{TEventCode}"/>
    public class ReceiverSensorModeRequestCompletedEventManager : IReceiverSensorModeRequestCompletedEventManager, IEnsEventManager, IEnsSubscriptionCounter<RICGroupEventCode>
    {
        #region Fields
        /// <summary>
        /// This lock is shared with the other managers built from the same instance, so commits on
        /// the command channel happen one at a time.
        /// </summary>
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        /// <summary>
        /// Number of active subscriptions. The notifier handler is attached only while this count
        /// is above zero.
        /// </summary>
        private int _numSubscriptions;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="ReceiverSensorModeRequestCompletedEventManager"/>.
        /// </summary>
        /// <param name="subscribeCommand">An instance of the <see cref="IEnsSubscribeV1Command"/> interface.</param>
        /// <param name="notifier">An instance of the <see cref="IPiccoloEventNotificationServiceNotifier"/> interface.</param>
        /// <param name="asyncLock">An instance of <see cref="AsyncLock"/>.</param>
        /// <param name="logger">An instance of <see cref="ICategorizedLogger"/>, or null.</param>
        public ReceiverSensorModeRequestCompletedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            // This event code is fixed per instance. It is used both for the subscription request
            // and for filtering notifications.
            EventCode = RICGroupEventCode.SensorModeRequestCompleted;
        }
        #endregion Constructors

        #region Public Events
        /// <summary>
        /// Event that is triggered when a Piccolo event notification matches the expected event group and code.
        /// </summary>
        public event EventHandler<IRicSensorModeRequestCompletedV1Notification> SensorModeRequestCompletedReceived;
        #endregion Public Events

        #region Public Properties
        /// <summary>
        /// Gets the event code handled by this manager.
        /// </summary>
        public RICGroupEventCode EventCode { get; }
        #endregion Public Properties

        #region Public Methods
        /// <inheritdoc />
        public int IncrementCount()
        {
            // The handler is attached only on the step from 0 to 1. Repeated subscribers increase
            // the count without adding another handler.
            _numSubscriptions++;
            if (1 == _numSubscriptions)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        /// <inheritdoc />
        public int DecrementCount(out int previousCount)
        {
            // The count from before the decrement is returned through previousCount, so the caller
            // can see whether anything was released.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            // The handler is detached only when the count lands exactly on zero. A call made at
            // zero detaches nothing.
            if (0 == _numSubscriptions)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // This clamps the count at zero. For example, 0 becomes -1 and then 0, which keeps the
            // 0-to-1 attach rule working for the next increment.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The handler is detached only if the count shows it is attached. This resets local
            // state and sends no request.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        /// <summary>
        /// Sends a request to subscribe to the event code.
        /// </summary>
        public async Task SubscribeAsync()
        {
            // This is a subscribe request (true) for the RIC group. This manager serves as the
            // counter for its code.
            EnsManagerSubscriptionRequest<RICGroupEventCode> request = new EnsManagerSubscriptionRequest<RICGroupEventCode>(
                SubscribeEventGroupIds.RIC, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // Only the commit runs under the lock, and the lock is released when the method
            // returns.
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a request to unsubscribe to the event code.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            // Identical to SubscribeAsync, except that false requests an unsubscribe.
            EnsManagerSubscriptionRequest<RICGroupEventCode> request = new EnsManagerSubscriptionRequest<RICGroupEventCode>(
                SubscribeEventGroupIds.RIC, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }
        #endregion Public Methods
        #region Private Methods
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The handler sees every notification. Only those in the Receiver group that carry
            // this event id go on.
            if (notification.GroupId != PiccoloEventGroupId.Receiver
                || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // If the payload cannot be read as a sensor-mode-completed notification, it is dropped
            // and no event is raised.
            if (!notification.TryGetRicSensorModeRequestCompletedV1Notification(out var timestampNotification))
            {
                return;
            }

            SensorModeRequestCompletedReceived?.Invoke(this, timestampNotification);
        }
        #endregion Private Methods
    }
}
