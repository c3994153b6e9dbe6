/*
 * Holds the multimodal group's heart-rate and temperature update event managers, building each
 * lazily with the four dependencies received at construction. ResetState forwards to whichever
 * child has been built.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class MultimodalEventsManager : IMultimodalEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        MultimodalHeartRateUpdateEventManager _multimodalHeartRateUpdateEventManager;
        MultimodalTemperatureUpdateEventManager _multimodalTemperatureUpdateEventManager;
        public MultimodalEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            // ThrowIfNull's result goes straight into the field; a null notifier, command or lock
            // fails construction here, while a null logger is stored as is.
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        public void ResetState()
        {
            // No lock is taken here; EnsSubscriptionManager invokes this while already holding the
            // shared lock.
            _multimodalHeartRateUpdateEventManager?.ResetState();
            _multimodalTemperatureUpdateEventManager?.ResetState();
        }

        /// <summary>
        /// The first read constructs the heart-rate child with the stored dependencies; later reads
        /// return that same child.
        /// </summary>
        public IMultimodalHeartRateUpdateEventManager HeartRateUpdate =>
            ThreadSafe.LazyInit(ref _multimodalHeartRateUpdateEventManager, () => new MultimodalHeartRateUpdateEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IMultimodalTemperatureUpdateEventManager TemperatureUpdate =>
            ThreadSafe.LazyInit(ref _multimodalTemperatureUpdateEventManager, () => new MultimodalTemperatureUpdateEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
