/*
 * Groups the three receiver-group event managers (status changed, controls changed, sensor mode
 * request completed) behind one object and lets callers subscribe or unsubscribe any mix of them
 * in one request. Each child manager is created on first property access and gets the same
 * subscribe command, notifier, lock and logger as this class. The batch methods build one
 * EnsManagerSubscriptionRequest for the RIC group, add the selected managers as subscription
 * counters, and commit it while holding the shared AsyncLock. This means batch commits and the
 * children's own SubscribeAsync and UnsubscribeAsync calls wait on the same lock.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using static PRINOZO.Common.Extensions.System.ThreadSafe;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class ReceiverEventsManager : IReceiverEventsManager
    {
        
        #region Fields
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// These stay null until the matching property is first read, which lets ResetState skip
        /// managers that were never created.
        /// </summary>
        private ReceiverStatusChangedEventManager _receiverStatusChangedEventManager;
        private ReceiverControlsChangedEventManager _receiverControlsChangedEventManager;
        private ReceiverSensorModeRequestCompletedEventManager _receiverSensorModeRequestCompletedEventManager;
        #endregion Fields

        #region Constructors
        public ReceiverEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // The command, notifier and lock are checked for null here; the logger is not, which
            // is why every log call below uses the null-conditional operator.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }
        #endregion Constructors

        #region Public Methods
        /// <inheritdoc />
        public void ResetState()
        {
            // Managers never read through their property are skipped. Each created child detaches
            // its notifier handler and zeroes its count only if it had subscriptions.
            _receiverStatusChangedEventManager?.ResetState();
            _receiverControlsChangedEventManager?.ResetState();
            _receiverSensorModeRequestCompletedEventManager?.ResetState();
        }
        /// <inheritdoc />
        public async Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false, bool sensorModeRequestCompleted = false)
        {
            // The true argument marks this as a subscribe request for the RIC event group. Reading
            // a property below creates that manager if it does not exist yet.
            EnsManagerSubscriptionRequest<RICGroupEventCode> request = new EnsManagerSubscriptionRequest<RICGroupEventCode>(
                SubscribeEventGroupIds.RIC, true, _subscribeCommand, _logger);
            if (statusChanged)
            {
                _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}.");
                // The properties are typed as interfaces, so the cast reaches the counter
                // interface the concrete manager implements. For example, statusChanged and
                // sensorModeRequestCompleted both true put two counters into one request, sent
                // with one commit.
                request.AddSubscription((IEnsSubscriptionCounter<RICGroupEventCode>)StatusChanged);
            }
            if (controlsChanged)
            {
                _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<RICGroupEventCode>)ControlsChanged);
            }
            if (sensorModeRequestCompleted)
            {
                _logger?.Info($"Requesting subscribe for {SensorModeRequestCompleted.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<RICGroupEventCode>)SensorModeRequestCompleted);
            }
            // With every flag false, the default, nothing was added, so the method returns without
            // taking the lock or sending a command.
            if(!request.HasAny)
            {
                return;
            }
            // The request is built outside the lock and only the commit runs under it. The using
            // declaration releases the lock when the method ends, whether the commit completes or
            // throws.
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }
        /// <inheritdoc />
        public Task SubscribeAllAsync()
        {
            return SubscribeManyAsync(true, true, true);
        }
        /// <inheritdoc />
        public async Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false, bool sensorModeRequestCompleted = false)
        {
            // Same steps as SubscribeManyAsync, but false marks the request as an unsubscribe for
            // the RIC group.
            EnsManagerSubscriptionRequest<RICGroupEventCode> request = new EnsManagerSubscriptionRequest<RICGroupEventCode>(
                SubscribeEventGroupIds.RIC, false, _subscribeCommand, _logger);
            if (statusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<RICGroupEventCode>)StatusChanged);
            }
            if (controlsChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<RICGroupEventCode>)ControlsChanged);
            }
            if (sensorModeRequestCompleted)
            {
                _logger?.Info($"Requesting unsubscribe for {SensorModeRequestCompleted.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<RICGroupEventCode>)SensorModeRequestCompleted);
            }
            // As in SubscribeManyAsync, an empty request returns before the lock is taken.
            if(!request.HasAny)
            {
                return;
            }
            using var _ = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }
        /// <inheritdoc />
        public Task UnsubscribeAllAsync()
        {
            return UnsubscribeManyAsync(true, true, true);
        }
        #endregion Public Methods
        #region Public Properties
        /// <summary>
        /// Event manager for Status Changed notifications.
        /// </summary>
        public IReceiverStatusChangedEventManager StatusChanged
        {
            get
            {
                // LazyInit fills the field from the factory on first access. The factory passes
                // the shared dependencies, so the child's own SubscribeAsync waits on the same
                // lock as the batch methods.
                return LazyInit(ref _receiverStatusChangedEventManager,
                    () => new ReceiverStatusChangedEventManager(_subscribeCommand,
                        _notifier,
                        _lock,
                        _logger));
            }
        }
        /// <summary>
        /// Event manager for Controls Changed notifications.
        /// </summary>
        public IReceiverControlsChangedEventManager ControlsChanged
        {
            get
            {
                return LazyInit(ref _receiverControlsChangedEventManager,
                    () => new ReceiverControlsChangedEventManager(_subscribeCommand,
                        _notifier,
                        _lock,
                        _logger));
            }
        }
        /// <summary>
        /// Event manager for Sensor Mode Request Completed notifications.
        /// </summary>
        public IReceiverSensorModeRequestCompletedEventManager SensorModeRequestCompleted
        {
            get
            {
                return LazyInit(ref _receiverSensorModeRequestCompletedEventManager,
                    () => new ReceiverSensorModeRequestCompletedEventManager(_subscribeCommand,
                        _notifier,
                        _lock,
                        _logger));
            }
        }
        #endregion Public Properties
    }
}
