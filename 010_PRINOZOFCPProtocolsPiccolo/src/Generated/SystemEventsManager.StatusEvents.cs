/*
 * Groups the four System-group event managers behind one object, so several System events can be
 * subscribed or unsubscribed in a single request. Each child manager is built on the first read of
 * its property and shares this object's subscribe command, notifier, lock and logger.
 * SubscribeManyAsync and UnsubscribeManyAsync add the chosen children to one
 * EnsManagerSubscriptionRequest for the System group. They commit it while holding the shared
 * AsyncLock, which is the same lock each child takes in its own SubscribeAsync and
 * UnsubscribeAsync, so commits from either path run one at a time. ResetState forwards to
 * whichever children exist.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// A concrete implementation of the <see cref="ISystemEventsManager"/>.
    /// </summary>
    public class SystemEventsManager : ISystemEventsManager
    {
        #region Fields
        /// <summary>
        /// Handed unchanged to every child manager, so all of them send commands through the same
        /// subscribe command and listen on the same notifier.
        /// </summary>
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// These stay null until the matching property is first read, and ResetState's
        /// null-conditional calls rely on that to skip children that were never created.
        /// </summary>
        private SystemStatusChangedEventManager _systemStatusChangedEventManager;
        private SystemControlsChangedEventManager _systemControlsChangedEventManager;
        private SystemBatteryStatusChangedEventManager _systemBatteryStatusChangedEventManager;
        private SystemWiCrosTxBatteryStatusChangedEventManager _systemWiCrosTxBatteryStatusChangedEventManager;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemEventsManager"/> class.
        /// </summary>
        /// <param name="subscribeCommand">A concrete command implementation to handle EnS subscription commands.</param>
        /// <param name="notifier">A <see cref="IPiccoloEventNotificationServiceNotifier"/> instance for subscribing for protocol events.</param>
        /// <param name="asyncLock">The asynchronous lock that should be used by all subscription managers to synchronize access to the spooling.</param>
        /// <param name="logger">For logging diagnostics.</param>        
        public SystemEventsManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // The command, notifier and lock pass through ThrowIfNull, but the logger is stored as
            // given, so every log call in this class uses ?. and a null logger only silences
            // logging.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }
        #endregion // Constructor

        #region ISystemEventsManager Implementation
        /// <inheritdoc />
        public void ResetState()
        {
            // Only clears the local count and handler hookup in each existing child; no subscribe
            // or unsubscribe request is committed here.
            _systemStatusChangedEventManager?.ResetState();
            _systemControlsChangedEventManager?.ResetState();
            _systemBatteryStatusChangedEventManager?.ResetState();
            _systemWiCrosTxBatteryStatusChangedEventManager?.ResetState();
        }

        /// <inheritdoc />
        public async Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false, bool batteryStatusChanged = false, bool wiCrosTxBatteryStatusChanged = false)
        {
            // Create a request to subscribe.
            var request = new EnsManagerSubscriptionRequest<SystemGroupEventCode>(SubscribeEventGroupIds.System, true, _subscribeCommand, _logger);

            // Reading the property creates the child if needed. The cast is required because the
            // property is typed as the event-specific interface while AddSubscription takes the
            // counter interface. With all flags false, which are the defaults, nothing is added.
            if (statusChanged)
            {
                _logger?.Info($"Requesting subscribe for {this.StatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<SystemGroupEventCode>)this.StatusChanged);
            }

            if (controlsChanged)
            {
                _logger?.Info($"Requesting subscribe for {this.ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<SystemGroupEventCode>)this.ControlsChanged);
            }

            if (batteryStatusChanged)
            {
                _logger?.Info($"Requesting subscribe for {this.BatteryStatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<SystemGroupEventCode>)this.BatteryStatusChanged);
            }

            if (wiCrosTxBatteryStatusChanged)
            {
                _logger?.Info($"Requesting subscribe for {this.WiCrosTxBatteryStatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<SystemGroupEventCode>)this.WiCrosTxBatteryStatusChanged);
            }

            // With no flags set, the method returns without taking the lock or committing
            // anything.
            if (request.HasAny)
            {
                // Holding the shared lock keeps this commit from overlapping the commits of the
                // child managers or of any other holder of the same AsyncLock.
                using (await _lock.LockAsync().ConfigureAwait(false))
                {
                    await request.CommitAsync().ConfigureAwait(false);
                }
            }
        }

        /// <inheritdoc />
        public Task SubscribeAllAsync()
        {
            // Selects all four events, so all four children are created and committed together in
            // one request rather than four.
            return this.SubscribeManyAsync(true, true, true, true);
        }

        /// <inheritdoc />
        public async Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false, bool batteryStatusChanged = false, bool wiCrosTxBatteryStatusChanged = false)
        {
            // Create a request to unsubscribe.
            var request = new EnsManagerSubscriptionRequest<SystemGroupEventCode>(SubscribeEventGroupIds.System, false, _subscribeCommand, _logger);

            // Mirrors the subscribe path, but the request was built with false, so the same
            // children are committed as an unsubscribe.
            if (statusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {this.StatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<SystemGroupEventCode>)this.StatusChanged);
            }

            if (controlsChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {this.ControlsChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<SystemGroupEventCode>)this.ControlsChanged);
            }

            if (batteryStatusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {this.BatteryStatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<SystemGroupEventCode>)this.BatteryStatusChanged);
            }

            if (wiCrosTxBatteryStatusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {this.WiCrosTxBatteryStatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<SystemGroupEventCode>)this.WiCrosTxBatteryStatusChanged);
            }

            // As in SubscribeManyAsync, an empty request skips both the lock and the commit.
            if (request.HasAny)
            {
                using (await _lock.LockAsync().ConfigureAwait(false))
                {
                    await request.CommitAsync().ConfigureAwait(false);
                }
            }
        }

        /// <inheritdoc />
        public Task UnsubscribeAllAsync()
        {
            // Selects all four events, so every child is created if it was not already, then
            // unsubscribed in one request.
            return this.UnsubscribeManyAsync(true, true, true, true);
        }

        /// <inheritdoc />
        public ISystemStatusChangedEventManager StatusChanged => ThreadSafe.LazyInit(ref _systemStatusChangedEventManager, () =>
            new SystemStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public ISystemControlsChangedEventManager ControlsChanged => ThreadSafe.LazyInit(ref _systemControlsChangedEventManager, () =>
            new SystemControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public ISystemBatteryStatusChangedEventManager BatteryStatusChanged => ThreadSafe.LazyInit(ref _systemBatteryStatusChangedEventManager, () =>
            new SystemBatteryStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public ISystemWiCrosTxBatteryStatusChangedEventManager WiCrosTxBatteryStatusChanged => ThreadSafe.LazyInit(ref _systemWiCrosTxBatteryStatusChangedEventManager, () =>
            new SystemWiCrosTxBatteryStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        #endregion // ISystemEventsManager Implementation
    }
}
