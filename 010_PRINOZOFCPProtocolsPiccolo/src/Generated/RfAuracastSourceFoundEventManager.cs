using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Event manager for Auracast Source Found event.
    /// </summary>
    /// <seealso cref="IEnsEventManager"/>
    /// <seealso cref="IRfAuracastSourceFoundEventManager"/>
    /// <seealso cref="IEnsSubscriptionCounter{TEventCode}"/>
    public class RfAuracastSourceFoundEventManager : IRfAuracastSourceFoundEventManager, IEnsEventManager, IEnsSubscriptionCounter<RFGroupEventCode>
    {
        #region Fields
        /// <summary>
        /// This lock is shared with the managers built from the same instance, so their commits run
        /// one at a time.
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
        /// Initializes a new instance of <see cref="RfAuracastSourceFoundEventManager"/>.
        /// </summary>
        /// <param name="subscribeCommand">An instance of the <see cref="IEnsSubscribeV1Command"/> interface.</param>
        /// <param name="notifier">An instance of the <see cref="IPiccoloEventNotificationServiceNotifier"/> interface.</param>
        /// <param name="asyncLock">An instance of <see cref="AsyncLock"/>.</param>
        /// <param name="logger">An instance of <see cref="ICategorizedLogger"/>, or null.</param>
        public RfAuracastSourceFoundEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            // This event code is fixed per instance. It is used for subscribing and for matching
            // notifications.
            EventCode = RFGroupEventCode.AuracastSourceFound;
        }
        #endregion Constructors

        #region Public Events
        /// <summary>
        /// Event that is triggered when a Piccolo event notification matches the expected event group and code.
        /// </summary>
        public event EventHandler<IRfAuracastSourceFoundV1Notification> AuracastSourceFoundReceived;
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
            // The handler is attached only when the count moves from 0 to 1. Further subscribers
            // only raise the count.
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
            // previousCount reports the count before this call, so the caller can see whether
            // anything was released.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            // The handler is detached only when the count lands on exactly zero. A call made at
            // zero detaches nothing.
            if (0 == _numSubscriptions)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // This clamps the count at zero. For example, 0 becomes -1 and then 0, so a later
            // increment attaches the handler again.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The handler is detached only if it is attached. This clears local state and sends
            // nothing to the device.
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
            // This is a subscribe request (true) for the RF group, and this manager is the counter
            // for its code.
            EnsManagerSubscriptionRequest<RFGroupEventCode> request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(
                SubscribeEventGroupIds.RF, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // The shared lock is taken for the commit alone and released when the method returns.
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a request to unsubscribe to the event code.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            // Same as SubscribeAsync, but false makes this an unsubscribe request.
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
            // Every notifier event reaches this handler. Only the RF group with a matching event
            // id passes.
            if (notification.GroupId != PiccoloEventGroupId.RF
                || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // If the payload cannot be read as a source-found notification, it is dropped without
            // raising the event.
            if (!notification.TryGetRfAuracastSourceFoundV1Notification(out var timestampNotification))
            {
                return;
            }

            AuracastSourceFoundReceived?.Invoke(this, timestampNotification);
        }
        #endregion Private Methods
    }
}
