/*
 * Holds the system group's four event managers (time-sync request, scheduled self-test failure,
 * system state change and power state change), each built on first access with the subscribe
 * command, notifier, shared lock and logger given to the constructor. ResetState forwards to the
 * built ones; EnsSubscriptionManager exposes this object through its System property.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class SystemEventsManager : ISystemEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Four backing fields, all null until the matching property is read.
        /// </summary>
        SystemDeviceTimeSyncRequestEventManager _systemDeviceTimeSyncRequestEventManager;
        SystemScheduledSelfTestFailureEventManager _systemScheduledSelfTestFailureEventManager;
        SystemSystemStateChangedEventManager _systemSystemStateChangedEventManager;
        SystemPowerStateChangedEventManager _systemPowerStateChangedEventManager;
        public SystemEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // A null command, notifier or lock throws here, before any child can be created with
            // it.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        /// <summary>
        /// The four resets run in field order and are skipped for unbuilt children, so a call
        /// before any property read does nothing.
        /// </summary>
        public void ResetState()
        {
            _systemDeviceTimeSyncRequestEventManager?.ResetState();
            _systemScheduledSelfTestFailureEventManager?.ResetState();
            _systemSystemStateChangedEventManager?.ResetState();
            _systemPowerStateChangedEventManager?.ResetState();
        }

        /// <summary>
        /// The first read constructs SystemDeviceTimeSyncRequestEventManager with the stored
        /// dependencies; later reads return it.
        /// </summary>
        public ISystemDeviceTimeSyncRequestEventManager DeviceTimeSyncRequest =>
            ThreadSafe.LazyInit(ref _systemDeviceTimeSyncRequestEventManager, () => new SystemDeviceTimeSyncRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public ISystemScheduledSelfTestFailureEventManager ScheduledSelfTestFailure =>
            ThreadSafe.LazyInit(ref _systemScheduledSelfTestFailureEventManager, () => new SystemScheduledSelfTestFailureEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public ISystemSystemStateChangedEventManager SystemStateChanged =>
            ThreadSafe.LazyInit(ref _systemSystemStateChangedEventManager, () => new SystemSystemStateChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public ISystemPowerStateChangedEventManager PowerStateChanged =>
            ThreadSafe.LazyInit(ref _systemPowerStateChangedEventManager, () => new SystemPowerStateChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
