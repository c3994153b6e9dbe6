/*
 * Builds and holds the AFS group's event managers; here there is one, FileChanged, created the
 * first time its property is read and given the subscribe command, notifier, lock and logger this
 * object received. ResetState reaches that child only once it exists.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsEventsManager : IAfsEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        AfsFileChangedEventManager _afsFileChangedEventManager;
        public AfsEventsManager(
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
            // The ?. skips the reset when FileChanged has never been read, since the field is
            // still null then; no child is created just to be reset.
            _afsFileChangedEventManager?.ResetState();
        }

        public IAfsFileChangedEventManager FileChanged =>
            ThreadSafe.LazyInit(ref _afsFileChangedEventManager, () => new AfsFileChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
