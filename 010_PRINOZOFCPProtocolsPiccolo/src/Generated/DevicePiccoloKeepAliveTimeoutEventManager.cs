/*
 * Lets callers receive the Device group's PiccoloKeepAliveTimeout notifications as a typed event,
 * with a count of how many subscriptions are active. SubscribeAsync and UnsubscribeAsync pass this
 * manager, as the subscription counter, to an EnsManagerSubscriptionRequest for the Device group
 * and commit it while holding the supplied AsyncLock. IncrementCount hooks OnEventReceived into
 * the shared notifier when the count first reaches 1, and DecrementCount unhooks it when the count
 * falls to 0. ResetState unhooks and zeroes the count directly.
 */
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;

// NOTE: This file contains GENERATED CODE. DO NOT MODIFY.
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Manages subscriptions to and receiving events for <see cref="DeviceGroupEventCode.PiccoloKeepAliveTimeout"/> of event group <see cref="SubscribeEventGroupIds.Device"/>.
    /// </summary>
    public class DevicePiccoloKeepAliveTimeoutEventManager : IDevicePiccoloKeepAliveTimeoutEventManager, IEnsEventManager, IEnsSubscriptionCounter<DeviceGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Active subscription count, always at least 0 after any method returns. Its transitions
        /// between 0 and 1 are what add or remove the notifier handler.
        /// </summary>
        private int _numSubscriptions;

        /// <summary>
        /// Constructor
        /// </summary>
        public DevicePiccoloKeepAliveTimeoutEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            this.EventCode = DeviceGroupEventCode.PiccoloKeepAliveTimeout;
        }

        /// <summary>
        /// Receives every notification the notifier raises. It returns early unless the byte values
        /// of group id and event id equal Device and PiccoloKeepAliveTimeout.
        /// </summary>
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if ((byte)notification.GroupId != (byte)SubscribeEventGroupIds.Device || notification.EventId != (byte)this.EventCode)
            {
                return;
            }

            // Raises PiccoloKeepAliveTimeoutReceived only for payloads that parse as the V1 typed
            // notification; the others are dropped without any error.
            if (notification.TryGetDevPiccoloKeepAliveTimeoutV1Notification(out var typedNotification))
            {
                this.PiccoloKeepAliveTimeoutReceived?.Invoke(this, typedNotification);
            }
        }

        /// <summary>
        /// The <see cref="IDevPiccoloKeepAliveTimeoutV1Notification"/> event.
        /// </summary>
        public event EventHandler<IDevPiccoloKeepAliveTimeoutV1Notification>? PiccoloKeepAliveTimeoutReceived;

        /// <see cref="IEnsSubscriptionCounter{TEnsEvent}.IncrementCount"/>
        public int IncrementCount()
        {
            _numSubscriptions++;
            if (_numSubscriptions == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }
            return _numSubscriptions;
        }

        /// <see cref="IEnsSubscriptionCounter{TEnsEvent}.DecrementCount"/>
        public int DecrementCount(out int previousCount)
        {
            // previousCount is the pre-decrement value. From 2, the result is 1 and the handler
            // stays attached; from 1, the result is 0 and the handler is removed.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            if (_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // A decrement from 0 produces -1, skips the detach, and is clamped to 0 here. The
            // caller can spot this case because previousCount is 0.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <see cref="IEnsSubscriptionCounter{TEnsEvent}.ResetState"/>
        public void ResetState()
        {
            // Only acts when subscriptions exist, so the handler is removed at most once and the
            // count ends at 0.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        /// <see cref="IEnsEventManager{TEnsEvent}.EventCode"/>
        public DeviceGroupEventCode EventCode { get; }

        /// <see cref="IEnsEventManager{TEnsEvent}.SubscribeAsync"/>
        public async Task SubscribeAsync()
        {
            // Builds a subscribe request (true) for this event code alone. The shared AsyncLock is
            // held only for the commit, serializing it with other commits that use the same lock.
            var request = new EnsManagerSubscriptionRequest<DeviceGroupEventCode>(SubscribeEventGroupIds.Device, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <see cref="IEnsEventManager{TEnsEvent}.UnsubscribeAsync"/>
        public async Task UnsubscribeAsync()
        {
            // Like SubscribeAsync, but false asks the request to unsubscribe this event code.
            var request = new EnsManagerSubscriptionRequest<DeviceGroupEventCode>(SubscribeEventGroupIds.Device, false, _subscribeCommand, _logger);
            request.AddSubscription(this);

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
