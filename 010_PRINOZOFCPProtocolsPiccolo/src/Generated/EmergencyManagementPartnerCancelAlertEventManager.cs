using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Service handling received Piccolo events Partner Cancel Alert from Piccolo event group Emergency Management.
    /// </summary>
    /// <seealso cref="IEmergencyManagementPartnerCancelAlertEventManager"/>
    
    public class EmergencyManagementPartnerCancelAlertEventManager : IEmergencyManagementPartnerCancelAlertEventManager, IEnsEventManager,
        IEnsSubscriptionCounter<EmergencyManagementGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        private int _numSubscriptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmergencyManagementPartnerCancelAlertEventManager"/> class.
        /// </summary>
        /// <param name="subscribeCommand">Command subscribing to event manager event codes.</param>
        /// <param name="notifier">Notifies event managers of received Piccolo events.</param>
        /// <param name="asyncLock">Manages thread synchronization of the event manager.</param>        
        /// <param name="logger">A logger to use for logging.</param>
        public EmergencyManagementPartnerCancelAlertEventManager(IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = EmergencyManagementGroupEventCode.PartnerCancelAlert;
        }

        #region IEventManager implementation
        #region IEventManager2 implementation

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The notifier raises every received event to all hooked managers, so events from
            // other groups or with another event id are dropped here before any parsing.
            if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement || notification.EventId != (Byte)EventCode)
                return;

            // If the payload cannot be read as a Partner Cancel Alert notification, nothing is
            // raised, so handlers only see notifications that parsed.
            if (notification.TryGetEmPartnerCancelAlertV1Notification(out var typedNotification))
                PartnerCancelAlertReceived?.Invoke(this, typedNotification);
        }

        /// <summary>
        /// Occurs when a Partner Cancel Alert event is received from the Piccolo service.
        /// </summary>    
        public event EventHandler<IEmPartnerCancelAlertV1Notification> PartnerCancelAlertReceived;

        #endregion

        #region IEnsSubscriptionCounter implementation

        public int IncrementCount()
        {
            // Only the step from zero to one attaches the handler, so it is hooked at most once
            // however many subscribers there are; attaching twice would raise each alert twice.
            if (++_numSubscriptions == 1)
                _notifier.PiccoloEventReceived += OnEventReceived;

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            // The count before the decrement is handed back so the caller can tell whether this
            // call moved it from one to zero.
            previousCount = _numSubscriptions;

            // Only the step from one to zero detaches the handler, matching the single attach in
            // IncrementCount.
            if (--_numSubscriptions == 0)
                _notifier.PiccoloEventReceived -= OnEventReceived;

            // Decrementing at zero gives -1, which skips the detach above and is clamped back to 0
            // here. An extra unsubscribe therefore returns 0 with previousCount 0.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        public void ResetState()
        {
            // The handler is attached only while the count is positive, so at zero there is
            // nothing to detach and the state is left untouched.
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Gets the event code of the event handled by this instance.
        /// </summary>
        /// <seealso cref="EmergencyManagementGroupEventCode"/>
        public EmergencyManagementGroupEventCode EventCode { get; }

        /// <summary>
        /// Subscribes to the Piccolo event Emergency Management - Partner Cancel Alert.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the command asynchronously.</returns>
        public async Task SubscribeAsync()
        {
            // The true flag makes this a subscribe request. It is built outside the lock so that
            // only the commit waits on it.
            var request = new EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>(
                SubscribeEventGroupIds.EmergencyManagement, true, _subscribeCommand, _logger);
            request.AddSubscription(this);

            // The lock is shared across managers, so commits to the device run one at a time.
            // ConfigureAwait(false) avoids resuming on the caller's context.
            using (await _lock.LockAsync().ConfigureAwait(false))
                await request.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Unsubscribes from the Piccolo event Emergency Management - Partner Cancel Alert.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the command asynchronously.</returns>
        public async Task UnsubscribeAsync()
        {
            // This mirrors SubscribeAsync with the flag set to false, so the commit unsubscribes
            // this event code.
            var request = new EnsManagerSubscriptionRequest<EmergencyManagementGroupEventCode>(
                SubscribeEventGroupIds.EmergencyManagement, false, _subscribeCommand, _logger);
            request.AddSubscription(this);

            using (await _lock.LockAsync().ConfigureAwait(false))
                await request.CommitAsync().ConfigureAwait(false);
        }
    }
}
