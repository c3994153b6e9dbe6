/*
 * Holds the three DFU event managers (progress update and the two transfer-complete events) and
 * creates each only when its property is first read. All three receive the subscribe command,
 * notifier, lock and logger given to this object, and ResetState forwards to whichever of them
 * exist.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class DfuEventsManager : IDfuEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// A null field here means that event manager has never been requested.
        /// </summary>
        DfuDfuProgressUpdateEventManager _dfuDfuProgressUpdateEventManager;
        DfuDfuComponentTransferCompleteEventManager _dfuDfuComponentTransferCompleteEventManager;
        DfuDfuInputFileTransferCompleteEventManager _dfuDfuInputFileTransferCompleteEventManager;
        public DfuEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            // The logger is not null-checked and reaches the children exactly as passed.
            _logger = logger;
        }

        /// <summary>
        /// Runs the three resets in field order; if no child has been built yet it returns without
        /// doing anything.
        /// </summary>
        public void ResetState()
        {
            _dfuDfuProgressUpdateEventManager?.ResetState();
            _dfuDfuComponentTransferCompleteEventManager?.ResetState();
            _dfuDfuInputFileTransferCompleteEventManager?.ResetState();
        }

        public IDfuDfuProgressUpdateEventManager DfuProgressUpdate =>
            ThreadSafe.LazyInit(ref _dfuDfuProgressUpdateEventManager, () => new DfuDfuProgressUpdateEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Like the other properties, this getter is where the child gets built, so reading it has
        /// the side effect of creating the manager.
        /// </summary>
        public IDfuDfuComponentTransferCompleteEventManager DfuComponentTransferComplete =>
            ThreadSafe.LazyInit(ref _dfuDfuComponentTransferCompleteEventManager, () => new DfuDfuComponentTransferCompleteEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDfuDfuInputFileTransferCompleteEventManager DfuInputFileTransferComplete =>
            ThreadSafe.LazyInit(ref _dfuDfuInputFileTransferCompleteEventManager, () => new DfuDfuInputFileTransferCompleteEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
