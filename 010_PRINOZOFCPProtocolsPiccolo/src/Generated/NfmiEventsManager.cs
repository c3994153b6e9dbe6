/*
 * Holds the NFMI group's two event managers, NfmiStatus and NfmiPhyRxData, each created the first
 * time its property is read, from the command, notifier, lock and logger stored here. ResetState
 * resets only created children.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class NfmiEventsManager : INfmiEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        /// <summary>
        /// Supplied by the caller so that both NFMI children share one lock with the rest of the
        /// tree.
        /// </summary>
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        NfmiNfmiStatusEventManager _nfmiNfmiStatusEventManager;
        NfmiNfmiPhyRxDataEventManager _nfmiNfmiPhyRxDataEventManager;
        public NfmiEventsManager(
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
        /// Children are left in their fields after the reset, so NfmiStatus and NfmiPhyRxData keep
        /// returning the same instances.
        /// </summary>
        public void ResetState()
        {
            _nfmiNfmiStatusEventManager?.ResetState();
            _nfmiNfmiPhyRxDataEventManager?.ResetState();
        }

        public INfmiNfmiStatusEventManager NfmiStatus =>
            ThreadSafe.LazyInit(ref _nfmiNfmiStatusEventManager, () => new NfmiNfmiStatusEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public INfmiNfmiPhyRxDataEventManager NfmiPhyRxData =>
            ThreadSafe.LazyInit(ref _nfmiNfmiPhyRxDataEventManager, () => new NfmiNfmiPhyRxDataEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
