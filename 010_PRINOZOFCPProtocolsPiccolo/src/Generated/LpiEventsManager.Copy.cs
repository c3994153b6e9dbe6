/*
 * Gives access to a lazily created LPI ContextChanged event manager and resets it. The manager is
 * built on first access and receives this object's command, notifier and AsyncLock, so its commits
 * share this lock.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class LpiEventsManager : ILpiEventsManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        public LpiEventsManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        public void ResetState()
        {
            // Uses a null-conditional call, so a reset before ContextChanged was ever read does
            // nothing.
            _lpiContextChangedEventManager?.ResetState();
        }

        private LpiContextChangedEventManager _lpiContextChangedEventManager;
        public ILpiContextChangedEventManager ContextChanged => ThreadSafe.LazyInit(ref _lpiContextChangedEventManager, () => new LpiContextChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Builds a new manager with the same four dependencies but does not store it in the
        /// backing field.
        /// </summary>
        private LpiContextChangedEventManager MakeContextChangedEventManager() => new LpiContextChangedEventManager(_subscribeCommand, _notifier, _lock, _logger);
    }
}
