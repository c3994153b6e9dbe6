using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Event manager for ANCS Ping event.
    /// </summary>
    /// <seealso cref="IEnsEventManager"/>
    /// <seealso cref="IRfAncsPingEventManager"/>
    /// <seealso cref="IEnsSubscriptionCounter{TEventCode}"/>
    public class RfAncsPingEventManager : IRfAncsPingEventManager, IEnsEventManager, IEnsSubscriptionCounter<RFGroupEventCode>
    {
        #region Fields
        /// <summary>
        /// This lock is shared with the managers built from the same instance, so commits on the
        /// command channel are serialized.
        /// </summary>
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        /// <summary>
        /// Number of active subscriptions. The notifier handler stays attached only while this
        /// count is above zero.
        /// </summary>
        private int _numSubscriptions;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="RfAncsPingEventManager"/>.
        /// </summary>
        /// <param name="subscribeCommand">An instance of the <see cref="IEnsSubscribeV1Command"/> interface.</param>
        /// <param name="notifier">An instance of the <see cref="IPiccoloEventNotificationServiceNotifier"/> interface.</param>
        /// <param name="asyncLock">An instance of <see cref="AsyncLock"/>.</param>
        /// <param name="logger">An instance of <see cref="ICategorizedLogger"/>, or null.</param>
        public RfAncsPingEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            // This event code is fixed per instance. It is used both to subscribe and to filter
            // notifications.
            EventCode = RFGroupEventCode.AncsPing;
        }
        #endregion Constructors

        #region Public Events
        /// <summary>
        /// Event that is triggered when a Piccolo event notification matches the expected event group and code.
        /// </summary>
        public event EventHandler<IRfAncsPingV1Notification> AncsPingReceived;
        #endregion Public Events

        #region Public Properties
        /// <summary>
        /// Gets the event code handled by this manager.
        /// </summary>
        public RFGroupEventCode EventCode { get; }
        #endregion Public Properties

        #region Public Methods
        /// <inheritdoc />
        public int IncrementCount()
        {
            // The handler is attached only on the 0-to-1 step, so there is one handler no matter
            // how many subscribers there are.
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
            // previousCount returns the count before this call so the caller can tell whether a
            // subscription was released.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            // The handler is detached only when the count reaches exactly zero. Starting from
            // zero, nothing is detached.
            if (0 == _numSubscriptions)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // This clamps the count at zero. For example, 0 becomes -1 and then 0, so the attach
            // rule still applies on the next increment.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The handler is detached only if the count shows it is attached. No request is sent
            // to the device.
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
            // This is a subscribe request (true) for the RF group, with this manager as the
            // counter for its code.
            EnsManagerSubscriptionRequest<RFGroupEventCode> request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(
                SubscribeEventGroupIds.RF, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // Only the commit runs under the shared lock, which is held until the method returns.
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a request to unsubscribe to the event code.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            // Same as SubscribeAsync, but false sends an unsubscribe.
            EnsManagerSubscriptionRequest<RFGroupEventCode> request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(
                SubscribeEventGroupIds.RF, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }
        #endregion Public Methods
        #region Private Methods
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The handler receives every notification. Only the RF group with this event id goes
            // on.
            if (notification.GroupId != PiccoloEventGroupId.RF
                || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // If the payload cannot be read as a ping notification, it is dropped and no event is
            // raised.
            if (!notification.TryGetRfAncsPingV1Notification(out var timestampNotification))
            {
                return;
            }

            AncsPingReceived?.Invoke(this, timestampNotification);
        }
        #endregion Private Methods
    }
}
