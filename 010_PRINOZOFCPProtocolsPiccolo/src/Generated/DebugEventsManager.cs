/*
 * Gives access to the debug group's console-message and exception-message event managers, creating
 * each lazily with the subscribe command, notifier, shared lock and logger captured at
 * construction. ResetState asks only the already created children to reset.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class DebugEventsManager : IDebugEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        DebugConsoleMessageEventManager _debugConsoleMessageEventManager;
        DebugExceptionMessageEventManager _debugExceptionMessageEventManager;
        public DebugEventsManager(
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
            // Takes no lock itself; EnsSubscriptionManager calls ResetState from inside its own
            // locked reset.
            _debugConsoleMessageEventManager?.ResetState();
            _debugExceptionMessageEventManager?.ResetState();
        }

        /// <summary>
        /// ThreadSafe.LazyInit receives the backing field by ref plus a factory, so the first read
        /// builds the child and stores it where ResetState looks for it.
        /// </summary>
        public IDebugConsoleMessageEventManager ConsoleMessage =>
            ThreadSafe.LazyInit(ref _debugConsoleMessageEventManager, () => new DebugConsoleMessageEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDebugExceptionMessageEventManager ExceptionMessage =>
            ThreadSafe.LazyInit(ref _debugExceptionMessageEventManager, () => new DebugExceptionMessageEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
