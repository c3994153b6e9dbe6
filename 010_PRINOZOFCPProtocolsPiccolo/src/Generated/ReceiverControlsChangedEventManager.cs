using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Event manager for Controls Changed event.
    /// </summary>
    /// <seealso cref="IEnsEventManager"/>
    /// <seealso cref="IReceiverControlsChangedEventManager"/>
    /// <seealso cref="IEnsSubscriptionCounter{TEventCode}"/>
    public class ReceiverControlsChangedEventManager : IReceiverControlsChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<RICGroupEventCode>
    {
        #region Fields
        /// <summary>
        /// This lock is shared with the other managers created with the same instance, and it
        /// serializes the commits on the command channel.
        /// </summary>
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        /// <summary>
        /// Number of active subscriptions. The handler is attached on the notifier only while this
        /// count is above zero.
        /// </summary>
        private int _numSubscriptions;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="ReceiverControlsChangedEventManager"/>.
        /// </summary>
        /// <param name="subscribeCommand">An instance of the <see cref="IEnsSubscribeV1Command"/> interface.</param>
        /// <param name="notifier">An instance of the <see cref="IPiccoloEventNotificationServiceNotifier"/> interface.</param>
        /// <param name="asyncLock">An instance of <see cref="AsyncLock"/>.</param>
        /// <param name="logger">An instance of <see cref="ICategorizedLogger"/>, or null.</param>
        public ReceiverControlsChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            // This event code is fixed per instance. It is used for the subscription request and
            // for matching incoming notifications.
            EventCode = RICGroupEventCode.ControlsChanged;
        }
        #endregion Constructors

        #region Public Events
        /// <summary>
        /// Event that is triggered when a Piccolo event notification matches the expected event group and code.
        /// </summary>
        public event EventHandler<IRicControlsChangedV1Notification> ControlsChangedReceived;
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
            // The handler is attached only when the count goes from 0 to 1, so at most one handler
            // is registered per instance.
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
            // previousCount is the count before this call. It lets the caller tell a real release
            // apart from a call made at zero.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            // The handler is detached only when the count reaches exactly zero. A call made at
            // zero goes to -1 and detaches nothing.
            if (0 == _numSubscriptions)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // This clamp keeps the count from going below zero. For example, 0 becomes -1 and then
            // 0, so a later increment attaches the handler again.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The handler is detached only if it was attached. This clears local state without
            // sending any unsubscribe request.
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
            // This is a subscribe request (true) for the RIC group, and it carries this manager as
            // the counter for its code.
            EnsManagerSubscriptionRequest<RICGroupEventCode> request = new EnsManagerSubscriptionRequest<RICGroupEventCode>(
                SubscribeEventGroupIds.RIC, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // The lock covers only the commit and is held until the method returns. Building the
            // request happens outside the lock.
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a request to unsubscribe to the event code.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            // Same as SubscribeAsync, but false makes this an unsubscribe request.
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
            // Every notifier event reaches this handler. Only the Receiver group with a matching
            // event id gets past this check.
            if (notification.GroupId != PiccoloEventGroupId.Receiver
                || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // A payload that cannot be read as a controls-changed notification is dropped without
            // notice.
            if (!notification.TryGetRicControlsChangedV1Notification(out var timestampNotification))
            {
                return;
            }

            ControlsChangedReceived?.Invoke(this, timestampNotification);
        }
        #endregion Private Methods
    }
}
