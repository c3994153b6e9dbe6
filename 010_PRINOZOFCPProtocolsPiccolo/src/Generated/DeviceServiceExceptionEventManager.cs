/*
 * Surfaces the Device group's ServiceException notifications as two typed events, one per payload
 * shape, and counts the subscriptions that keep it listening. Subscribe and unsubscribe calls
 * commit an EnsManagerSubscriptionRequest containing this manager while holding the injected
 * AsyncLock. The counter methods attach OnEventReceived to the shared notifier on the transition
 * from 0 to 1 and detach it on the return to 0. Each matching notification is then tried against
 * both payload parsers.
 */
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;

// NOTE: This file contains GENERATED CODE. DO NOT MODIFY.
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Manages subscriptions to and receiving events for <see cref="DeviceGroupEventCode.ServiceException"/> of event group <see cref="SubscribeEventGroupIds.Device"/>.
    /// </summary>
    public class DeviceServiceExceptionEventManager : IDeviceServiceExceptionEventManager, IEnsEventManager, IEnsSubscriptionCounter<DeviceGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Subscription count that gates whether OnEventReceived is attached to the notifier. It is
        /// never left below 0.
        /// </summary>
        private int _numSubscriptions;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceServiceExceptionEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            this.EventCode = DeviceGroupEventCode.ServiceException;
        }

        /// <summary>
        /// Called for every notification from the notifier. It returns unless the group id and
        /// event id, as bytes, match Device and ServiceException.
        /// </summary>
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if ((byte)notification.GroupId != (byte)SubscribeEventGroupIds.Device || notification.EventId != (byte)this.EventCode)
            {
                return;
            }

            // The two parse attempts are independent, not else-if. A payload accepted by both
            // parsers raises both events, and one accepted by neither raises nothing.
            if (notification.TryGetDevServiceExceptionV1Notification(out var typedNotification))
            {
                this.ServiceExceptionReceived?.Invoke(this, typedNotification);
            }
            // The second attempt targets the QpError variant and raises
            // ServiceExceptionQpErrorReceived on success, regardless of whether the first parse
            // succeeded.
            if (notification.TryGetDevServiceExceptionQpErrorV1Notification(out var typedNotification1))
            {
                this.ServiceExceptionQpErrorReceived?.Invoke(this, typedNotification1);
            }
        }

        /// <summary>
        /// The <see cref="IDevServiceExceptionV1Notification"/> event.
        /// </summary>
        public event EventHandler<IDevServiceExceptionV1Notification>? ServiceExceptionReceived;
        /// <summary>
        /// The <see cref="IDevServiceExceptionQpErrorV1Notification"/> event.
        /// </summary>
        public event EventHandler<IDevServiceExceptionQpErrorV1Notification>? ServiceExceptionQpErrorReceived;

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
            // Returns the pre-decrement value through previousCount. For example, 1 becomes 0 and
            // detaches the handler, while 4 becomes 3 and keeps it.
            previousCount = _numSubscriptions;
            _numSubscriptions--;
            if (_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // If the count was already 0, the decrement yields -1, skips the detach and is clamped
            // here. The result is previousCount 0 and a return value of 0.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <see cref="IEnsSubscriptionCounter{TEnsEvent}.ResetState"/>
        public void ResetState()
        {
            // Skips the detach when there are no subscriptions, so the handler is never removed
            // twice. The count ends at 0 in both branches.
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
            // A subscribe (true) request for this event code. The lock covers only CommitAsync,
            // serializing it with commits from managers that share this AsyncLock.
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
            // The unsubscribe variant: false makes the request remove this event code.
            var request = new EnsManagerSubscriptionRequest<DeviceGroupEventCode>(SubscribeEventGroupIds.Device, false, _subscribeCommand, _logger);
            request.AddSubscription(this);

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
