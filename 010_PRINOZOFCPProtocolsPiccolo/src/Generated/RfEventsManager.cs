/*
 * Holds the RF group's eight event managers, covering RF status, receive and transmit status, log
 * and merged-log readiness, battery state and the two tinnitus events. Each is built the first
 * time its property is read, from the subscribe command, notifier, AsyncLock and logger the
 * constructor stored, so all eight share one command, notifier and lock. ResetState forwards a
 * reset to the built ones and leaves the others unbuilt, so a reset never creates managers no
 * caller asked for.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class RfEventsManager : IRfEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        /// <summary>
        /// Not created here: the caller's instance is kept, so every RF child receives that same
        /// lock.
        /// </summary>
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Eight backing fields, each null until its property is first read.
        /// </summary>
        RfRfStatusEventManager _rfRfStatusEventManager;
        RfLogReadyEventManager _rfLogReadyEventManager;
        RfRfRxStatusEventManager _rfRfRxStatusEventManager;
        RfRfTxStatusEventManager _rfRfTxStatusEventManager;
        RfMergedLogReadyEventManager _rfMergedLogReadyEventManager;
        RfBatteryStateEventManager _rfBatteryStateEventManager;
        RfTinnitusTherapyUpdateEventManager _rfTinnitusTherapyUpdateEventManager;
        RfTinnitusAdviceRequestEventManager _rfTinnitusAdviceRequestEventManager;
        public RfEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // The checks run in parameter order, so with several null arguments the exception
            // names subscribeCommand first.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        /// <summary>
        /// Resets run in field order; the method takes no lock itself, and EnsSubscriptionManager
        /// calls it while holding the shared one.
        /// </summary>
        public void ResetState()
        {
            _rfRfStatusEventManager?.ResetState();
            _rfLogReadyEventManager?.ResetState();
            _rfRfRxStatusEventManager?.ResetState();
            _rfRfTxStatusEventManager?.ResetState();
            _rfMergedLogReadyEventManager?.ResetState();
            _rfBatteryStateEventManager?.ResetState();
            _rfTinnitusTherapyUpdateEventManager?.ResetState();
            _rfTinnitusAdviceRequestEventManager?.ResetState();
        }

        /// <summary>
        /// Reading RfStatus the first time constructs RfRfStatusEventManager; the property name
        /// drops the group prefix that the type and field repeat.
        /// </summary>
        public IRfRfStatusEventManager RfStatus =>
            ThreadSafe.LazyInit(ref _rfRfStatusEventManager, () => new RfRfStatusEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IRfLogReadyEventManager LogReady =>
            ThreadSafe.LazyInit(ref _rfLogReadyEventManager, () => new RfLogReadyEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IRfRfRxStatusEventManager RfRxStatus =>
            ThreadSafe.LazyInit(ref _rfRfRxStatusEventManager, () => new RfRfRxStatusEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IRfRfTxStatusEventManager RfTxStatus =>
            ThreadSafe.LazyInit(ref _rfRfTxStatusEventManager, () => new RfRfTxStatusEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IRfMergedLogReadyEventManager MergedLogReady =>
            ThreadSafe.LazyInit(ref _rfMergedLogReadyEventManager, () => new RfMergedLogReadyEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IRfBatteryStateEventManager BatteryState =>
            ThreadSafe.LazyInit(ref _rfBatteryStateEventManager, () => new RfBatteryStateEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IRfTinnitusTherapyUpdateEventManager TinnitusTherapyUpdate =>
            ThreadSafe.LazyInit(ref _rfTinnitusTherapyUpdateEventManager, () => new RfTinnitusTherapyUpdateEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <summary>
        /// Last of the eight; a new RF event manager needs a field, a property like this one and a
        /// line in ResetState.
        /// </summary>
        public IRfTinnitusAdviceRequestEventManager TinnitusAdviceRequest =>
            ThreadSafe.LazyInit(ref _rfTinnitusAdviceRequestEventManager, () => new RfTinnitusAdviceRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
