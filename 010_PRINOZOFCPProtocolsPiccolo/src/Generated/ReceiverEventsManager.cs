/*
 * Holds the receiver group's three event managers, RicDevInfo, RicEndReport and
 * ReceiverFitNeedDetected, creating each on first access with the subscribe command, notifier,
 * lock and logger received here. EnsSubscriptionManager exposes this object as Receiver and routes
 * the RIC group id to it. ResetState forwards to built children only.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class ReceiverEventsManager : IReceiverEventsManager
    {
        /// <summary>
        /// The four dependencies are only passed to children; this class calls none of them.
        /// </summary>
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        ReceiverRicDevInfoEventManager _receiverRicDevInfoEventManager;
        ReceiverRicEndReportEventManager _receiverRicEndReportEventManager;
        ReceiverReceiverFitNeedDetectedEventManager _receiverReceiverFitNeedDetectedEventManager;
        public ReceiverEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        public void ResetState()
        {
            // Each line is guarded with ?. because an unread property leaves its field null.
            _receiverRicDevInfoEventManager?.ResetState();
            _receiverRicEndReportEventManager?.ResetState();
            _receiverReceiverFitNeedDetectedEventManager?.ResetState();
        }

        /// <summary>
        /// The first read constructs ReceiverRicDevInfoEventManager and keeps it in its field for
        /// later reads and for ResetState.
        /// </summary>
        public IReceiverRicDevInfoEventManager RicDevInfo =>
            ThreadSafe.LazyInit(ref _receiverRicDevInfoEventManager, () => new ReceiverRicDevInfoEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IReceiverRicEndReportEventManager RicEndReport =>
            ThreadSafe.LazyInit(ref _receiverRicEndReportEventManager, () => new ReceiverRicEndReportEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IReceiverReceiverFitNeedDetectedEventManager ReceiverFitNeedDetected =>
            ThreadSafe.LazyInit(ref _receiverReceiverFitNeedDetectedEventManager, () => new ReceiverReceiverFitNeedDetectedEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
