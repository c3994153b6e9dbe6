/*
 * Owns the device group's seven event managers, each created lazily from the four dependencies
 * this constructor checks and stores. Nothing is subscribed here: this object only decides when a
 * child comes into existence and passes every child the same subscribe command, notifier,
 * AsyncLock and logger. ResetState walks the children in declaration order and skips those never
 * created, so a parent can clear state without forcing construction of unused managers.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class DeviceEventsManager : IDeviceEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Backing fields for the seven children, each null until its matching property below is
        /// first read.
        /// </summary>
        DeviceDeviceInfoEventManager _deviceDeviceInfoEventManager;
        DeviceComponentInfoEventManager _deviceComponentInfoEventManager;
        DeviceIoRequestEventManager _deviceIoRequestEventManager;
        DeviceIoIndicationEventManager _deviceIoIndicationEventManager;
        DeviceIoHousekeepingEventManager _deviceIoHousekeepingEventManager;
        DeviceConditionMonitoringEventManager _deviceConditionMonitoringEventManager;
        DeviceBetaFeaturesEventManager _deviceBetaFeaturesEventManager;
        public DeviceEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // ThrowIfNull's result is assigned straight to the field, so the check and the store
            // share one line; a null here stops construction before any child can capture it.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        /// <summary>
        /// Resetting does not clear the fields, so after a reset each property still returns the
        /// same child instance.
        /// </summary>
        public void ResetState()
        {
            _deviceDeviceInfoEventManager?.ResetState();
            _deviceComponentInfoEventManager?.ResetState();
            _deviceIoRequestEventManager?.ResetState();
            _deviceIoIndicationEventManager?.ResetState();
            _deviceIoHousekeepingEventManager?.ResetState();
            _deviceConditionMonitoringEventManager?.ResetState();
            _deviceBetaFeaturesEventManager?.ResetState();
        }

        /// <summary>
        /// Reading DeviceInfo the first time constructs DeviceDeviceInfoEventManager with the
        /// shared dependencies; every property below follows the same create-on-first-read pattern
        /// with its own field.
        /// </summary>
        public IDeviceDeviceInfoEventManager DeviceInfo =>
            ThreadSafe.LazyInit(ref _deviceDeviceInfoEventManager, () => new DeviceDeviceInfoEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDeviceComponentInfoEventManager ComponentInfo =>
            ThreadSafe.LazyInit(ref _deviceComponentInfoEventManager, () => new DeviceComponentInfoEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDeviceIoRequestEventManager IORequest =>
            ThreadSafe.LazyInit(ref _deviceIoRequestEventManager, () => new DeviceIoRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDeviceIoIndicationEventManager IOIndication =>
            ThreadSafe.LazyInit(ref _deviceIoIndicationEventManager, () => new DeviceIoIndicationEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDeviceIoHousekeepingEventManager IOHousekeeping =>
            ThreadSafe.LazyInit(ref _deviceIoHousekeepingEventManager, () => new DeviceIoHousekeepingEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDeviceConditionMonitoringEventManager ConditionMonitoring =>
            ThreadSafe.LazyInit(ref _deviceConditionMonitoringEventManager, () => new DeviceConditionMonitoringEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IDeviceBetaFeaturesEventManager BetaFeatures =>
            ThreadSafe.LazyInit(ref _deviceBetaFeaturesEventManager, () => new DeviceBetaFeaturesEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
