/*
 * Bundles the managers for IMU status changes, controls changes and sleep-monitoring status
 * changes, so callers can address them singly through properties or together in one subscription
 * request. Each child is built lazily from this object's command, notifier, lock and logger, so
 * every child commit and every batched commit made here take the same AsyncLock.
 * SubscribeManyAsync and UnsubscribeManyAsync gather the flagged children into one IMU-group
 * request, log each one, and commit once under the lock; the All variants set all three flags.
 * ResetState forwards to whichever children exist.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class ImuEventsManager : IImuEventsManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Null until the matching property is first read; ResetState relies on that to skip
        /// children never created.
        /// </summary>
        private ImuStatusChangedEventManager _imuStatusChangedEventManager;
        private ImuControlsChangedEventManager _imuControlsChangedEventManager;
        private ImuSleepMonitoringStatusChangedEventManager _imuSleepMonitoringStatusChangedEventManager;

        public ImuEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // Only the logger may be null; the other dependencies are checked here, and every
            // logger call below uses ?. .
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        public void ResetState()
        {
            _imuStatusChangedEventManager?.ResetState();
            _imuControlsChangedEventManager?.ResetState();
            _imuSleepMonitoringStatusChangedEventManager?.ResetState();
        }

        public async Task SubscribeManyAsync(
            bool statusChanged = false,
            bool controlsChanged = false,
            bool sleepMonitoringStatusChanged = false)
        {
            // Built with true, where UnsubscribeManyAsync passes false; flagged children are added
            // to this single request so one commit covers them.
            EnsManagerSubscriptionRequest<IMUGroupEventCode> request = new EnsManagerSubscriptionRequest<IMUGroupEventCode>(SubscribeEventGroupIds.IMU, true, _subscribeCommand, _logger);
            if (statusChanged)
            {
                // Reading StatusChanged here creates that child on first use, before it is added.
                _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}.");
                // The property is typed as the public manager interface; the cast reaches the
                // counter interface the concrete class implements.
                request.AddSubscription((IEnsSubscriptionCounter<IMUGroupEventCode>)this.StatusChanged);
            }

            if (controlsChanged)
            {
                _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<IMUGroupEventCode>)this.ControlsChanged);
            }

            if (sleepMonitoringStatusChanged)
            {
                _logger?.Info($"Requesting subscribe for {SleepMonitoringStatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<IMUGroupEventCode>)this.SleepMonitoringStatusChanged);
            }

            // Example: calling with all flags false adds nothing, so no lock is taken and nothing
            // is committed.
            if (!request.HasAny)
                return;

            // The lock is held only around the commit; it is the same instance the children use,
            // so a child's own SubscribeAsync cannot run its commit at the same time.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Example: this builds one request with all three children and commits it once, rather
        /// than making three separate commits.
        /// </summary>
        public async Task SubscribeAllAsync()
            => await SubscribeManyAsync(
                    statusChanged: true,
                    controlsChanged: true,
                    sleepMonitoringStatusChanged: true
                )
                .ConfigureAwait(false);

        public async Task UnsubscribeManyAsync(
            bool statusChanged = false,
            bool controlsChanged = false,
            bool sleepMonitoringStatusChanged = false)
        {
            // Mirror of SubscribeManyAsync; only the false argument differs.
            EnsManagerSubscriptionRequest<IMUGroupEventCode> request = new EnsManagerSubscriptionRequest<IMUGroupEventCode>(SubscribeEventGroupIds.IMU, false, _subscribeCommand, _logger);
            if (statusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<IMUGroupEventCode>)this.StatusChanged);
            }

            if (controlsChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<IMUGroupEventCode>)this.ControlsChanged);
            }

            if (sleepMonitoringStatusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {SleepMonitoringStatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<IMUGroupEventCode>)this.SleepMonitoringStatusChanged);
            }

            if (!request.HasAny)
                return;

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAllAsync()
            => await UnsubscribeManyAsync(
                    statusChanged: true,
                    controlsChanged: true,
                    sleepMonitoringStatusChanged: true
                )
                .ConfigureAwait(false);

        public IImuStatusChangedEventManager StatusChanged
        {
            get
            {
                // The field is passed by reference for ThreadSafe.LazyInit to fill, and it is this
                // field that ResetState later reads.
                return ThreadSafe.LazyInit(
                    ref _imuStatusChangedEventManager,
                    () => new ImuStatusChangedEventManager(
                        _subscribeCommand, 
                        _notifier, 
                        _lock, 
                        _logger)
                );
            }
        }

        public IImuControlsChangedEventManager ControlsChanged
        {
            get
            {
                return ThreadSafe.LazyInit(
                    ref _imuControlsChangedEventManager,
                    () => new ImuControlsChangedEventManager(
                        _subscribeCommand, 
                        _notifier, 
                        _lock, 
                        _logger)
                );
            }
        }

        public IImuSleepMonitoringStatusChangedEventManager SleepMonitoringStatusChanged
        {
            get
            {
                // Shares the same four dependencies as the other children, including the lock.
                return ThreadSafe.LazyInit(
                    ref _imuSleepMonitoringStatusChangedEventManager,
                    () => new ImuSleepMonitoringStatusChangedEventManager(
                        _subscribeCommand, 
                        _notifier, 
                        _lock, 
                        _logger)
                );
            }
        }
    }
}
