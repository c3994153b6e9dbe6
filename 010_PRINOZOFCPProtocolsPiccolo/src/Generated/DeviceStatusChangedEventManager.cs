/*
 * Turns device-group status-changed notifications into StatusChangedReceived events, listening to
 * the notifier only while at least one subscription is counted. IncrementCount hooks
 * OnEventReceived in on the first count, and DecrementCount removes it when the count returns to
 * zero. The async subscribe pair commits a device-group request containing only this manager under
 * the supplied AsyncLock, and ResetState clears local state without a request.
 */
#region Using Statements
using System;
using System.Threading.Tasks;
using Nito.AsyncEx;
using PRINOZO.Common.Logging;
#endregion

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class DeviceStatusChangedEventManager : IDeviceStatusChangedEventManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        private int _numSubscriptions;

        public DeviceStatusChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand, 
            IPiccoloEventNotificationServiceNotifier notifier, 
            AsyncLock asyncLock, 
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            // EventCode is set once here and has no setter, so the filter in OnEventReceived
            // targets the same event id for the life of the object.
            EventCode = DeviceGroupEventCode.StatusChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Device || notification.EventId != (byte) EventCode)
                return;

            if (notification.TryGetDevStatusChangedV1Notification(out var notificationArgs))
            {
                // The null-conditional invoke skips raising when no listener has attached to
                // StatusChangedReceived.
                StatusChangedReceived?.Invoke(this, notificationArgs);
            }
        }

        public event EventHandler<IDevStatusChangedV1Notification> StatusChangedReceived;
        
        /// <summary>
        /// With the count already at 1 or more, the handler is attached, so further calls hook
        /// nothing in.
        /// </summary>
        public int IncrementCount()
        {
            if (++_numSubscriptions == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }            

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            // Example: at 2 this records 2, the count drops to 1 and the handler stays; at 1 it
            // records 1, drops to 0 and detaches.
            previousCount = _numSubscriptions;

            if (--_numSubscriptions == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
            // A zero count means the handler is not attached, so there is nothing to remove.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }
        
        public DeviceGroupEventCode EventCode { get; }
        public async Task SubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<DeviceGroupEventCode>(SubscribeEventGroupIds.Device, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // The lock is awaited with ConfigureAwait(false), so the commit may resume on a
            // thread-pool thread rather than the caller's context.
            using(await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
            
        }

        public async Task UnsubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<DeviceGroupEventCode>(SubscribeEventGroupIds.Device, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using(await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
