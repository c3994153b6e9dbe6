/*
 * Holds the LPI group's single event manager, ContextChanged, and creates it on first access from
 * the subscribe command, notifier, lock and logger given to the constructor; ResetState passes a
 * reset to it once it exists. SubscribeAsync in EnsSubscriptionManager calls this child directly
 * for LPI requests.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class LpiEventsManager : ILpiEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        LpiContextChangedEventManager _lpiContextChangedEventManager;
        public LpiEventsManager(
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
            // Skipped while the field is null, so resetting an unused LPI group does nothing.
            _lpiContextChangedEventManager?.ResetState();
        }

        public ILpiContextChangedEventManager ContextChanged =>
            ThreadSafe.LazyInit(ref _lpiContextChangedEventManager, () => new LpiContextChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
