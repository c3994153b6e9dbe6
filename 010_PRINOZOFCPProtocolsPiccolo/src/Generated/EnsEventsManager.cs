/*
 * Holds the ENS group's two event managers, stream payload request and software update, each
 * constructed on first access from the subscribe command, notifier, shared lock and logger
 * received here. ResetState touches a child only after it exists.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class EnsEventsManager : IEnsEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        EnsStreamPayloadRequestEventManager _ensStreamPayloadRequestEventManager;
        EnsSwUpdateEventManager _ensSwUpdateEventManager;
        public EnsEventsManager(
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

        /// <summary>
        /// Takes no lock of its own; the caller in EnsSubscriptionManager already holds the shared
        /// lock when it invokes this.
        /// </summary>
        public void ResetState()
        {
            _ensStreamPayloadRequestEventManager?.ResetState();
            _ensSwUpdateEventManager?.ResetState();
        }

        public IEnsStreamPayloadRequestEventManager StreamPayloadRequest =>
            ThreadSafe.LazyInit(ref _ensStreamPayloadRequestEventManager, () => new EnsStreamPayloadRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// The first read of SwUpdate builds EnsSwUpdateEventManager and stores it in its field;
        /// later reads return that stored child.
        /// </summary>
        public IEnsSwUpdateEventManager SwUpdate =>
            ThreadSafe.LazyInit(ref _ensSwUpdateEventManager, () => new EnsSwUpdateEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
