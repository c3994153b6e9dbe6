/*
 * Turns the Device group's ConnectionInactive notifications from the shared Piccolo notifier into
 * a typed .NET event, and keeps a reference count of subscriptions. SubscribeAsync and
 * UnsubscribeAsync wrap this manager in an EnsManagerSubscriptionRequest for the Device group and
 * commit it while holding the supplied AsyncLock. The count methods attach OnEventReceived to the
 * notifier when the count goes from 0 to 1 and detach it when the count drops back to 0.
 * Notifications are therefore filtered here only while at least one subscription is active.
 */
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;

// NOTE: This file contains GENERATED CODE. DO NOT MODIFY.
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Manages subscriptions to and receiving events for <see cref="DeviceGroupEventCode.ConnectionInactive"/> of event group <see cref="SubscribeEventGroupIds.Device"/>.
    /// </summary>
    public class DeviceConnectionInactiveEventManager : IDeviceConnectionInactiveEventManager, IEnsEventManager, IEnsSubscriptionCounter<DeviceGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Number of active subscriptions. It is kept at zero or above, and its 0/1 transitions
        /// decide when the notifier handler is attached or detached.
        /// </summary>
        private int _numSubscriptions;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceConnectionInactiveEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            this.EventCode = DeviceGroupEventCode.ConnectionInactive;
        }

        /// <summary>
        /// Every notification from the notifier arrives here. It first drops anything whose group
        /// id or event id does not match Device/ConnectionInactive, comparing both as bytes.
        /// </summary>
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if ((byte)notification.GroupId != (byte)SubscribeEventGroupIds.Device || notification.EventId != (byte)this.EventCode)
            {
                return;
            }

            // ConnectionInactiveReceived is raised only when the payload parses as the V1 typed
            // notification. A matching id whose payload fails to parse is dropped silently.
            if (notification.TryGetDevConnectionInactiveV1Notification(out var typedNotification))
            {
                this.ConnectionInactiveReceived?.Invoke(this, typedNotification);
            }
        }

        /// <summary>
        /// The <see cref="IDevConnectionInactiveV1Notification"/> event.
        /// </summary>
        public event EventHandler<IDevConnectionInactiveV1Notification>? ConnectionInactiveReceived;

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
            // previousCount reports the value before the decrement. For example, 1 gives
            // previousCount 1 and count 0, and the handler is detached; 2 gives 1, and the handler
            // is kept.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            if (_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // A call made with the count already at 0 yields -1. That skips the detach above and
            // is clamped back to 0 here, so previousCount 0 with a result of 0 marks the extra
            // call.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <see cref="IEnsSubscriptionCounter{TEnsEvent}.ResetState"/>
        public void ResetState()
        {
            // Detaches and zeroes only when something is subscribed, so repeated resets never try
            // to remove a handler that was not added.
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
            // The true flag selects a subscribe request. The request is built outside the lock,
            // and only the commit is serialized with other commits on the same AsyncLock.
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
            // Same as SubscribeAsync, but false makes the request unsubscribe this event code.
            var request = new EnsManagerSubscriptionRequest<DeviceGroupEventCode>(SubscribeEventGroupIds.Device, false, _subscribeCommand, _logger);
            request.AddSubscription(this);

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
