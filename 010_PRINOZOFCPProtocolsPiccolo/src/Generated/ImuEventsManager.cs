/*
 * Holds the IMU group's three request event managers (argument, command and communication
 * requests), each built on first access from the subscribe command, notifier, lock and logger this
 * object keeps. ResetState forwards only to children already built, and takes no lock itself.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class ImuEventsManager : IImuEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Null until the corresponding property is read; ResetState relies on that null to skip a
        /// child.
        /// </summary>
        ImuImuArgumentRequestEventManager _imuImuArgumentRequestEventManager;
        ImuImuCommandRequestEventManager _imuImuCommandRequestEventManager;
        ImuImuCommunicationRequestEventManager _imuImuCommunicationRequestEventManager;
        public ImuEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            // The lock is the caller's instance, not a new one, so when built by
            // EnsSubscriptionManager these children share it with every other group.
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        public void ResetState()
        {
            _imuImuArgumentRequestEventManager?.ResetState();
            _imuImuCommandRequestEventManager?.ResetState();
            _imuImuCommunicationRequestEventManager?.ResetState();
        }

        /// <summary>
        /// The first read constructs ImuImuArgumentRequestEventManager and stores it in its field;
        /// later reads return the stored child.
        /// </summary>
        public IImuImuArgumentRequestEventManager ImuArgumentRequest =>
            ThreadSafe.LazyInit(ref _imuImuArgumentRequestEventManager, () => new ImuImuArgumentRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IImuImuCommandRequestEventManager ImuCommandRequest =>
            ThreadSafe.LazyInit(ref _imuImuCommandRequestEventManager, () => new ImuImuCommandRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IImuImuCommunicationRequestEventManager ImuCommunicationRequest =>
            ThreadSafe.LazyInit(ref _imuImuCommunicationRequestEventManager, () => new ImuImuCommunicationRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
