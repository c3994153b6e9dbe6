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
    /// <seealso cref="INfmiStatusChangedEventManager"/>
    /// <seealso cref="IEnsSubscriptionCounter{TEventCode}"/>
    public class NfmiStatusChangedEventManager : INfmiStatusChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<NFMIGroupEventCode>
    {
        #region Fields
        /// <summary>
        /// This lock is passed in from outside, so every manager built with the same instance takes
        /// turns committing requests on the command channel.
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
        /// Initializes a new instance of <see cref="NfmiStatusChangedEventManager"/>.
        /// </summary>
        /// <param name="subscribeCommand">An instance of the <see cref="IEnsSubscribeV1Command"/> interface.</param>
        /// <param name="notifier">An instance of the <see cref="IPiccoloEventNotificationServiceNotifier"/> interface.</param>
        /// <param name="asyncLock">An instance of <see cref="AsyncLock"/>.</param>
        /// <param name="logger">An instance of <see cref="ICategorizedLogger"/>, or null.</param>
        public NfmiStatusChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            // This event code is fixed for the life of the instance. It is used both for the
            // subscription request and for filtering notifications.
            EventCode = NFMIGroupEventCode.StatusChanged;
        }
        #endregion Constructors

        #region Public Events
        /// <summary>
        /// Event that is triggered when a Piccolo event notification matches the expected event group and code.
        /// </summary>
        public event EventHandler<INfmiStatusChangedV1Notification> StatusChangedReceived;
        #endregion Public Events

        #region Public Properties
        /// <summary>
        /// Gets the event code handled by this manager.
        /// </summary>
        public NFMIGroupEventCode EventCode { get; }
        #endregion Public Properties

        #region Public Methods
        /// <inheritdoc />
        public int IncrementCount()
        {
            // The handler is attached only on the step from 0 to 1. Later increments just count,
            // so the handler is never added twice, however many subscribers there are.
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
            // previousCount holds the value from before the decrement. The caller can compare it
            // with the return value to see whether a subscription was actually released.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            // The handler is detached only when the count lands exactly on zero. Starting from 0,
            // the count drops to -1, so no detach happens here.
            if (0 == _numSubscriptions)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // This clamps the count back to zero. For example, 0 becomes -1 and then 0 again, so
            // the next increment still sees the 0-to-1 step and attaches the handler.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The handler is detached only when the count is positive, because that is the only
            // time it is attached. No unsubscribe request is sent; only the local state is
            // cleared.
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
            // The request is built with true for subscribe, using the NFMI group. This manager is
            // added as the counter for its own event code.
            EnsManagerSubscriptionRequest<NFMIGroupEventCode> request = new EnsManagerSubscriptionRequest<NFMIGroupEventCode>(
                SubscribeEventGroupIds.NFMI, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // The lock is taken only around the commit. It is held until the method returns, so
            // commits from managers that share this lock never overlap.
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a request to unsubscribe to the event code.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            // Same as SubscribeAsync, but false marks the request as an unsubscribe.
            EnsManagerSubscriptionRequest<NFMIGroupEventCode> request = new EnsManagerSubscriptionRequest<NFMIGroupEventCode>(
                SubscribeEventGroupIds.NFMI, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }
        #endregion Public Methods
        #region Private Methods
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The notifier raises this handler for every group and event. Anything outside the
            // NFMI group or with a different event id is ignored. The event code is compared as a
            // byte because EventId is compared against that cast.
            if (notification.GroupId != PiccoloEventGroupId.NFMI
                || notification.EventId != (byte)EventCode)
            {
                return;
            }

            // A notification whose payload cannot be read as this type is dropped without raising
            // the event.
            if (!notification.TryGetNfmiStatusChangedV1Notification(out var timestampNotification))
            {
                return;
            }

            StatusChangedReceived?.Invoke(this, timestampNotification);
        }
        #endregion Private Methods
    }
}
