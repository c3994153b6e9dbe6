using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Event manager for Status Changed event.
    /// </summary>
    /// <seealso cref="IEnsEventManager"/>
    /// <seealso cref="IReceiverStatusChangedEventManager"/>
    /// <seealso cref="IEnsSubscriptionCounter{TEventCode}"/>
    public class ReceiverStatusChangedEventManager : IReceiverStatusChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<RICGroupEventCode>
    {
        #region Fields
        /// <summary>
        /// This lock is shared with the sibling managers so that their commits on the command
        /// channel take turns.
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
        /// Initializes a new instance of <see cref="ReceiverStatusChangedEventManager"/>.
        /// </summary>
        /// <param name="subscribeCommand">An instance of the <see cref="IEnsSubscribeV1Command"/> interface.</param>
        /// <param name="notifier">An instance of the <see cref="IPiccoloEventNotificationServiceNotifier"/> interface.</param>
        /// <param name="asyncLock">An instance of <see cref="AsyncLock"/>.</param>
        /// <param name="logger">An instance of <see cref="ICategorizedLogger"/>, or null.</param>
        public ReceiverStatusChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            // This event code is fixed per instance. It is used for the request and for
            // notification matching.
            EventCode = RICGroupEventCode.StatusChanged;
        }
        #endregion Constructors

        #region Public Events
        /// <summary>
        /// Event that is triggered when a Piccolo event notification matches the expected event group and code.
        /// </summary>
        public event EventHandler<IRicStatusChangedV1Notification> StatusChangedReceived;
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
            // The handler is attached only when the count rises from 0 to 1, so each instance
            // registers it at most once.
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
            // previousCount gives the count before this call, so the caller can tell whether a
            // subscription was actually held.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            // The handler is detached only when the count reaches exactly zero. A call made at
            // zero goes to -1 first and detaches nothing.
            if (0 == _numSubscriptions)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // This clamps the count back to zero. For example, 0 becomes -1 and then 0, so the
            // next increment still attaches the handler.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The handler is removed only if it is attached. This clears local state without
            // notifying the device.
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
            // This is a subscribe request (true) for the RIC group, with this manager as the
            // counter for its code.
            EnsManagerSubscriptionRequest<RICGroupEventCode> request = new EnsManagerSubscriptionRequest<RICGroupEventCode>(
                SubscribeEventGroupIds.RIC, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // The shared lock is held only for the commit, until the method returns.
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a request to unsubscribe to the event code.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            // Same as SubscribeAsync, but false sends an unsubscribe.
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
            // All notifier events arrive here. Only the Receiver group with a matching event id
            // gets through.
            if (notification.GroupId != PiccoloEventGroupId.Receiver
                || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // A payload that cannot be read as a status-changed notification is dropped without
            // raising the event.
            if (!notification.TryGetRicStatusChangedV1Notification(out var timestampNotification))
            {
                return;
            }

            StatusChangedReceived?.Invoke(this, timestampNotification);
        }
        #endregion Private Methods
    }
}
