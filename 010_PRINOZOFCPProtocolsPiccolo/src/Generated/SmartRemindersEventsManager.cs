/*
 * Holds the smart-reminders group's two event managers, NotifyReminder and GetLogResponse, each
 * created lazily from the four dependencies captured by the constructor. ResetState resets only
 * the children that have been created.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class SmartRemindersEventsManager : ISmartRemindersEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        SmartRemindersNotifyReminderEventManager _smartRemindersNotifyReminderEventManager;
        SmartRemindersGetLogResponseEventManager _smartRemindersGetLogResponseEventManager;
        public SmartRemindersEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            // The logger alone is not checked, so a null logger reaches both children unchanged.
            _logger = logger;
        }

        public void ResetState()
        {
            // This method acquires no lock; its caller in EnsSubscriptionManager runs it inside
            // the shared lock.
            _smartRemindersNotifyReminderEventManager?.ResetState();
            _smartRemindersGetLogResponseEventManager?.ResetState();
        }

        /// <summary>
        /// The first read of NotifyReminder builds the child and stores it where ResetState finds
        /// it; the same holds for GetLogResponse.
        /// </summary>
        public ISmartRemindersNotifyReminderEventManager NotifyReminder =>
            ThreadSafe.LazyInit(ref _smartRemindersNotifyReminderEventManager, () => new SmartRemindersNotifyReminderEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public ISmartRemindersGetLogResponseEventManager GetLogResponse =>
            ThreadSafe.LazyInit(ref _smartRemindersGetLogResponseEventManager, () => new SmartRemindersGetLogResponseEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
