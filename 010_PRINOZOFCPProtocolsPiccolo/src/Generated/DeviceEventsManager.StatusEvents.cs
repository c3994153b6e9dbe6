/*
 * Collects lazily created managers for seven Device group event codes and subscribes or
 * unsubscribes any combination of them in one batched request. Each property creates its manager
 * on first use from this instance's subscribe command, notifier, AsyncLock and logger, so every
 * child commits under the same lock. SubscribeManyAsync and UnsubscribeManyAsync add each selected
 * manager to a single EnsManagerSubscriptionRequest and commit it once under that lock; the All
 * variants simply pass every flag. ResetState forwards to whichever managers have been created and
 * leaves the rest alone.
 */
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

// NOTE: This file contains GENERATED CODE. DO NOT MODIFY.
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Holds no subscription counts of its own. Counts live in the individual managers, which this
    /// class creates on demand and keeps in the nullable fields below.
    /// </summary>
    public class DeviceEventsManager : IDeviceEventsManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
    
        /// <summary>
        /// These fields stay null until the matching property is first read. ResetState relies on
        /// that to skip managers that were never created.
        /// </summary>
        private DeviceStatusChangedEventManager? _deviceStatusChangedEventManager;
        private DeviceServiceExceptionEventManager? _deviceServiceExceptionEventManager;
        private DeviceNvmErrorEventManager? _deviceNvmErrorEventManager;
        private DeviceServiceUnavailableEventManager? _deviceServiceUnavailableEventManager;
        private DeviceConnectionInactiveEventManager? _deviceConnectionInactiveEventManager;
        private DeviceServicesResetEventManager? _deviceServicesResetEventManager;
        private DevicePiccoloKeepAliveTimeoutEventManager? _devicePiccoloKeepAliveTimeoutEventManager;
    
        public DeviceEventsManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            // The command, notifier and lock are required because every child manager is built
            // from them. The logger may be null, which is why this class only uses it through ?.
            // calls.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        /// <summary>
        /// Resets only the managers already created, so nothing is instantiated here. Each child
        /// detaches its notifier handler and zeroes its count if it had subscriptions.
        /// </summary>
        public void ResetState()
        {
            _deviceStatusChangedEventManager?.ResetState();
            _deviceServiceExceptionEventManager?.ResetState();
            _deviceNvmErrorEventManager?.ResetState();
            _deviceServiceUnavailableEventManager?.ResetState();
            _deviceConnectionInactiveEventManager?.ResetState();
            _deviceServicesResetEventManager?.ResetState();
            _devicePiccoloKeepAliveTimeoutEventManager?.ResetState();
        }

        /// <see cref="IDeviceEventsManager.SubscribeManyAsync"/>
        public async Task SubscribeManyAsync(bool statusChanged = false, bool serviceException = false, bool nvmError = false, bool serviceUnavailable = false, bool connectionInactive = false, bool servicesReset = false, bool piccoloKeepAliveTimeout = false)
        {
            // One request for the Device group, with true meaning subscribe, collects every
            // selected event code. The device therefore receives a single commit instead of one
            // per event.
            var request = new EnsManagerSubscriptionRequest<DeviceGroupEventCode>(SubscribeEventGroupIds.Device, true, _subscribeCommand, _logger);
            if (statusChanged)
            {
                // Reading the property here is also what creates the manager on first use, before
                // it is added to the request.
                _logger?.Info($"Requesting subscribe for {this.StatusChanged.EventCode}.");
                // The explicit cast needs the returned manager to also implement
                // IEnsSubscriptionCounter; otherwise it throws InvalidCastException.
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.StatusChanged);
            }
            if (serviceException)
            {
                _logger?.Info($"Requesting subscribe for {this.ServiceException.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.ServiceException);
            }
            if (nvmError)
            {
                _logger?.Info($"Requesting subscribe for {this.NvmError.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.NvmError);
            }
            if (serviceUnavailable)
            {
                _logger?.Info($"Requesting subscribe for {this.ServiceUnavailable.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.ServiceUnavailable);
            }
            if (connectionInactive)
            {
                _logger?.Info($"Requesting subscribe for {this.ConnectionInactive.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.ConnectionInactive);
            }
            if (servicesReset)
            {
                _logger?.Info($"Requesting subscribe for {this.ServicesReset.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.ServicesReset);
            }
            if (piccoloKeepAliveTimeout)
            {
                _logger?.Info($"Requesting subscribe for {this.PiccoloKeepAliveTimeout.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.PiccoloKeepAliveTimeout);
            }
    
            // If every flag is false (the default for each parameter), nothing was added. The
            // method then returns without taking the lock or committing anything.
            if (!request.HasAny)
            {
                return;
            }
    
            // This is the same lock instance handed to every child manager. A batch commit here
            // therefore cannot interleave with a single manager's SubscribeAsync or
            // UnsubscribeAsync.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <see cref="IDeviceEventsManager.SubscribeAllAsync"/>
        public Task SubscribeAllAsync()
        {
            // Passes true for all seven flags, so every event code handled by this class goes into
            // one subscribe request.
            return SubscribeManyAsync(statusChanged: true, serviceException: true, nvmError: true, serviceUnavailable: true, connectionInactive: true, servicesReset: true, piccoloKeepAliveTimeout: true);
        }
    
    /// <see cref="IDeviceEventsManager.UnsubscribeManyAsync"/>
        public async Task UnsubscribeManyAsync(bool statusChanged = false, bool serviceException = false, bool nvmError = false, bool serviceUnavailable = false, bool connectionInactive = false, bool servicesReset = false, bool piccoloKeepAliveTimeout = false)
        {
            // Mirrors SubscribeManyAsync, with false meaning unsubscribe. Reading a property for a
            // set flag still creates that manager, even if it was never subscribed.
            var request = new EnsManagerSubscriptionRequest<DeviceGroupEventCode>(SubscribeEventGroupIds.Device, false, _subscribeCommand, _logger);
            if (statusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {this.StatusChanged.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.StatusChanged);
            }
            if (serviceException)
            {
                _logger?.Info($"Requesting unsubscribe for {this.ServiceException.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.ServiceException);
            }
            if (nvmError)
            {
                _logger?.Info($"Requesting unsubscribe for {this.NvmError.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.NvmError);
            }
            if (serviceUnavailable)
            {
                _logger?.Info($"Requesting unsubscribe for {this.ServiceUnavailable.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.ServiceUnavailable);
            }
            if (connectionInactive)
            {
                _logger?.Info($"Requesting unsubscribe for {this.ConnectionInactive.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.ConnectionInactive);
            }
            if (servicesReset)
            {
                _logger?.Info($"Requesting unsubscribe for {this.ServicesReset.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.ServicesReset);
            }
            if (piccoloKeepAliveTimeout)
            {
                _logger?.Info($"Requesting unsubscribe for {this.PiccoloKeepAliveTimeout.EventCode}.");
                request.AddSubscription((IEnsSubscriptionCounter<DeviceGroupEventCode>)this.PiccoloKeepAliveTimeout);
            }
    
            // Same early exit as in SubscribeManyAsync when no flag is set, so no lock is taken
            // and no command is sent.
            if (!request.HasAny)
            {
                return;
            }
    
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <see cref="IDeviceEventsManager.UnsubscribeAllAsync"/>
        public Task UnsubscribeAllAsync()
        {
            // Unsubscribes all seven event codes in one request and one commit, rather than seven
            // separate lock acquisitions.
            return UnsubscribeManyAsync(statusChanged: true, serviceException: true, nvmError: true, serviceUnavailable: true, connectionInactive: true, servicesReset: true, piccoloKeepAliveTimeout: true);
        }
    
        /// <see cref="IDeviceEventsManager.StatusChanged"/>
        public IDeviceStatusChangedEventManager StatusChanged => ThreadSafe.LazyInit(ref _deviceStatusChangedEventManager, () => new DeviceStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <see cref="IDeviceEventsManager.ServiceException"/>
        public IDeviceServiceExceptionEventManager ServiceException => ThreadSafe.LazyInit(ref _deviceServiceExceptionEventManager, () => new DeviceServiceExceptionEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <see cref="IDeviceEventsManager.NvmError"/>
        public IDeviceNvmErrorEventManager NvmError => ThreadSafe.LazyInit(ref _deviceNvmErrorEventManager, () => new DeviceNvmErrorEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <see cref="IDeviceEventsManager.ServiceUnavailable"/>
        public IDeviceServiceUnavailableEventManager ServiceUnavailable => ThreadSafe.LazyInit(ref _deviceServiceUnavailableEventManager, () => new DeviceServiceUnavailableEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <see cref="IDeviceEventsManager.ConnectionInactive"/>
        public IDeviceConnectionInactiveEventManager ConnectionInactive => ThreadSafe.LazyInit(ref _deviceConnectionInactiveEventManager, () => new DeviceConnectionInactiveEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <see cref="IDeviceEventsManager.ServicesReset"/>
        public IDeviceServicesResetEventManager ServicesReset => ThreadSafe.LazyInit(ref _deviceServicesResetEventManager, () => new DeviceServicesResetEventManager(_subscribeCommand, _notifier, _lock, _logger));
        /// <see cref="IDeviceEventsManager.PiccoloKeepAliveTimeout"/>
        public IDevicePiccoloKeepAliveTimeoutEventManager PiccoloKeepAliveTimeout => ThreadSafe.LazyInit(ref _devicePiccoloKeepAliveTimeoutEventManager, () => new DevicePiccoloKeepAliveTimeoutEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
