/*
 * Routes RF-group notifications from a shared Piccolo event notifier to typed .NET events, with
 * one manager class per RF event code, and sends subscribe or unsubscribe commands for those
 * codes. Each per-event manager keeps a subscription count and attaches its handler to the
 * notifier only when the count steps from 0 to 1, and detaches it when the count steps from 1 to
 * 0. That way the notifier holds at most one handler per manager, however many subscriptions stack
 * up. Subscribe and unsubscribe calls build an EnsManagerSubscriptionRequest for the RF group, add
 * the manager to it, and commit it while holding an AsyncLock. RfEventsManager gives the same
 * command, notifier, lock and logger to every manager it creates, so all their commits queue on
 * one lock, and it can batch several event codes into a single commit.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Numerics;
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using System.Linq;
using Nito.AsyncEx;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Serves the AuracastStatusChanged code. It pairs a reference-counted hookup to the notifier
    /// with subscribe and unsubscribe requests that carry this manager as their only entry.
    /// </summary>
    public class RfAuracastStatusChangedEventManager : IRfAuracastStatusChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<RFGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Number of outstanding subscriptions; it decides when the notifier handler is attached or
        /// detached. It is only changed by IncrementCount, DecrementCount and ResetState, none of
        /// which take _lock.
        /// </summary>
        private int _numSubscriptions = 0;

        public RfAuracastStatusChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            // The event code is fixed here. OnEventReceived compares it, cast to a byte, with the
            // incoming EventId, and the subscription request uses it to name the event.
            EventCode = RFGroupEventCode.AuracastStatusChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // The notifier delivers every Piccolo event to every attached handler, so anything
            // outside the RF group or carrying another event id is dropped here.
            if (notification.GroupId != PiccoloEventGroupId.RF || notification.EventId != (byte)this.EventCode) { return; }
            // Even when group and id match, the event is raised only if the notification parses as
            // the V1 payload; otherwise it is ignored without logging.
            if (notification.TryGetRfAuracastStatusChangedV1Notification(out var theNotify))
            {
                AuracastStatusChangedReceived?.Invoke(this, theNotify);
            }
        }

        public event EventHandler<IRfAuracastStatusChangedV1Notification> AuracastStatusChangedReceived;

        /// <summary>
        /// Attaches the handler on the first subscription only. For example, starting at 0, the
        /// first call returns 1 and attaches; a second call returns 2 and attaches nothing more.
        /// Nothing in this class calls this method; the class passes itself to the request in
        /// SubscribeAsync and UnsubscribeAsync.
        /// </summary>
        public int IncrementCount()
        {
            var result = ++_numSubscriptions;
            if (result == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        /// <summary>
        /// Reports the count before the decrement through previousCount and returns the count after
        /// it. Trace from 2: previousCount is 2 and it returns 1, with the handler kept. From 1: it
        /// returns 0 and detaches. From 0: the count goes to -1, which is not 0, so nothing is
        /// detached, and the clamp below brings it back to 0, so it returns 0 with previousCount 0.
        /// </summary>
        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;

            var result = --_numSubscriptions;
            if (result == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // Keeps the count from staying negative after an unmatched decrement, so a later
            // IncrementCount still sees the 0-to-1 step and reattaches the handler.
            _numSubscriptions = Math.Max(0, _numSubscriptions);

            return _numSubscriptions;
        }

        /// <summary>
        /// Clears local state only: it detaches the handler and zeroes the count when any
        /// subscription is outstanding. It sends no unsubscribe command. At a count of 0 it does
        /// nothing, because the handler is not attached then.
        /// </summary>
        public void ResetState()
        {
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        public RFGroupEventCode EventCode { get; }

        /// <summary>
        /// The request is built and filled before the lock is taken; only CommitAsync runs under
        /// the shared lock. The true argument marks it as a subscribe request for the RF group.
        /// </summary>
        public async Task SubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            // This AsyncLock instance is shared with every sibling manager and with
            // RfEventsManager, so this commit also waits for their commits.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Mirrors SubscribeAsync, passing false to build an unsubscribe request for this manager's
        /// single code.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
    
    /// <summary>
    /// Same pattern as the other per-event managers, fixed to the BlePairedDeviceListChanged code
    /// and raising its V1 notification.
    /// </summary>
    public class RfBlePairedDeviceListChangedEventManager : IRfBlePairedDeviceListChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<RFGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        private int _numSubscriptions = 0;

        public RfBlePairedDeviceListChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = RFGroupEventCode.BlePairedDeviceListChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // RF notifications for other event codes reach this handler too and are filtered out
            // by this comparison.
            if (notification.GroupId != PiccoloEventGroupId.RF || notification.EventId != (byte)this.EventCode) { return; }
            if (notification.TryGetRfBlePairedDeviceListChangedV1Notification(out var theNotify))
            {
                BlePairedDeviceListChangedReceived?.Invoke(this, theNotify);
            }
        }

        public event EventHandler<IRfBlePairedDeviceListChangedV1Notification> BlePairedDeviceListChangedReceived;

        public int IncrementCount()
        {
            var result = ++_numSubscriptions;
            if (result == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        /// <summary>
        /// Returns the post-decrement count, clamped at zero. The handler is detached only on the
        /// exact 1-to-0 step.
        /// </summary>
        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;

            var result = --_numSubscriptions;
            if (result == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = Math.Max(0, _numSubscriptions);

            return _numSubscriptions;
        }

        /// <summary>
        /// Used during a reset; it drops the notifier hookup without contacting the device.
        /// </summary>
        public void ResetState()
        {
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        public RFGroupEventCode EventCode { get; }

        public async Task SubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Commits an unsubscribe request holding only this manager, under the shared lock.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
    
    /// <summary>
    /// Same pattern again, fixed to the BroadcastDeviceListChanged code.
    /// </summary>
    public class RfBroadcastDeviceListChangedEventManager : IRfBroadcastDeviceListChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<RFGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        private int _numSubscriptions = 0;

        public RfBroadcastDeviceListChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = RFGroupEventCode.BroadcastDeviceListChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF || notification.EventId != (byte)this.EventCode) { return; }
            // Subscribers get the parsed V1 payload, not the raw notification; a payload that
            // fails to parse raises nothing.
            if (notification.TryGetRfBroadcastDeviceListChangedV1Notification(out var theNotify))
            {
                BroadcastDeviceListChangedReceived?.Invoke(this, theNotify);
            }
        }

        public event EventHandler<IRfBroadcastDeviceListChangedV1Notification> BroadcastDeviceListChangedReceived;

        public int IncrementCount()
        {
            var result = ++_numSubscriptions;
            if (result == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;

            var result = --_numSubscriptions;
            if (result == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            // After decrementing from 0 the count is briefly -1; this puts it back to 0 before it
            // is returned.
            _numSubscriptions = Math.Max(0, _numSubscriptions);

            return _numSubscriptions;
        }

        public void ResetState()
        {
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        public RFGroupEventCode EventCode { get; }

        /// <summary>
        /// Builds a subscribe request for the RF group with this manager as its single entry and
        /// commits it while holding the shared lock.
        /// </summary>
        public async Task SubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public async Task UnsubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
    
    /// <summary>
    /// Same pattern, fixed to the ControlsChanged code, but it exposes two payload versions through
    /// two separate events.
    /// </summary>
    public class RfControlsChangedEventManager : IRfControlsChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<RFGroupEventCode>
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        private int _numSubscriptions = 0;

        public RfControlsChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;
            EventCode = RFGroupEventCode.ControlsChanged;
        }

        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF || notification.EventId != (byte)this.EventCode) { return; }
            // The V1 and V1a parses are tried one after the other, and neither result stops the
            // other try. Each event is raised only if its own parse succeeds.
            if (notification.TryGetRfControlsChangedV1Notification(out var theNotify))
            {
                ControlsChangedReceived?.Invoke(this, theNotify);
            }
            // Handlers on ControlsChangedV1aReceived see only notifications that parse as V1a.
            if (notification.TryGetRfControlsChangedV1aNotification(out var theNotifya))
            {
                ControlsChangedV1aReceived?.Invoke(this, theNotifya);
            }
        }

        public event EventHandler<IRfControlsChangedV1Notification> ControlsChangedReceived;
        /// <summary>
        /// Both events share one subscription count and one notifier hookup, so subscribing once
        /// serves listeners of either version.
        /// </summary>
        public event EventHandler<IRfControlsChangedV1aNotification> ControlsChangedV1aReceived;

        public int IncrementCount()
        {
            var result = ++_numSubscriptions;
            if (result == 1)
            {
                _notifier.PiccoloEventReceived += OnEventReceived;
            }

            return _numSubscriptions;
        }

        /// <summary>
        /// The handler that is detached here feeds both events, so reaching zero silences V1 and
        /// V1a listeners alike.
        /// </summary>
        public int DecrementCount(out int previousCount)
        {
            previousCount = _numSubscriptions;

            var result = --_numSubscriptions;
            if (result == 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
            }

            _numSubscriptions = Math.Max(0, _numSubscriptions);

            return _numSubscriptions;
        }

        public void ResetState()
        {
            if (_numSubscriptions > 0)
            {
                _notifier.PiccoloEventReceived -= OnEventReceived;
                _numSubscriptions = 0;
            }
        }

        public RFGroupEventCode EventCode { get; }

        public async Task SubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, true, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The unsubscribe covers the ControlsChanged code as a whole; no per-version unsubscribe
        /// exists here.
        /// </summary>
        public async Task UnsubscribeAsync()
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, false, _subscribeCommand, _logger);
            request.AddSubscription(this);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }
    }
    
    /// <summary>
    /// Front end for every RF event manager. It creates each manager on first use from the shared
    /// dependencies, and it batches subscribe or unsubscribe requests for any mix of RF codes into
    /// one commit.
    /// </summary>
    public class RfEventsManager : IRfEventsManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// These fields stay null until the matching property is first read. ResetState relies on
        /// that and skips managers that were never created.
        /// </summary>
        private RfStatusChangedEventManager _rfStatusChangedEventManager;
        private RfControlsChangedEventManager _rfControlsChangedEventManager;
        private RfAncsPingEventManager _rfAncsPingEventManager;
        private RfTestResultEventManager _rfTestResultEventManager;
        private RfBlePairedDeviceListChangedEventManager _rfBlePairedDeviceListChangedEventManager;
        private RfBroadcastDeviceListChangedEventManager _rfBroadcastDeviceListChangedEventManager;
        private RfAuracastSourceFoundEventManager _rfAuracastSourceFoundEventManager;
        private RfAuracastStatusChangedEventManager _rfAuracastStatusChangedEventManager;

        public RfEventsManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
        {
            // The command, notifier and lock are required and checked here. The logger is not
            // checked and may be null, which is why every log call below uses the ?. operator.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }
        
        /// <summary>
        /// Resets only the managers that have been created, through the ?. calls. It never creates
        /// a manager and never sends a command.
        /// </summary>
        public void ResetState()
        {
            _rfStatusChangedEventManager?.ResetState();
            _rfControlsChangedEventManager?.ResetState();
            _rfAncsPingEventManager?.ResetState();
            _rfTestResultEventManager?.ResetState();
            _rfBlePairedDeviceListChangedEventManager?.ResetState();
            _rfBroadcastDeviceListChangedEventManager?.ResetState();
            _rfAuracastSourceFoundEventManager?.ResetState();
            _rfAuracastStatusChangedEventManager?.ResetState();
        }
        
        /// <summary>
        /// Each true flag reads the matching property, which creates that manager if needed, logs
        /// the request, and adds the manager to a single subscribe request. For example, passing
        /// statusChanged and ancsPing produces one commit that carries two entries.
        /// </summary>
        public async Task SubscribeManyAsync(bool statusChanged = default, bool controlsChanged = default, bool ancsPing = default, bool testResult = default, bool blePairedDeviceListChanged = default, bool broadcastDeviceListChanged = default, bool auracastSourceFound = default, bool auracastStatusChanged = default)
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, true, _subscribeCommand, _logger);
            // Going through the StatusChanged property, not the field, makes sure the manager
            // exists before it is logged and added.
            if(statusChanged) { _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}."); request.AddSubscription(StatusChanged); }
            if(controlsChanged) { _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}."); request.AddSubscription(ControlsChanged); }
            if(ancsPing) { _logger?.Info($"Requesting subscribe for {AncsPing.EventCode}."); request.AddSubscription(AncsPing); }
            if(testResult) { _logger?.Info($"Requesting subscribe for {TestResult.EventCode}."); request.AddSubscription(TestResult); }
            if(blePairedDeviceListChanged) { _logger?.Info($"Requesting subscribe for {BlePairedDeviceListChanged.EventCode}."); request.AddSubscription(BlePairedDeviceListChanged); }
            if(broadcastDeviceListChanged) { _logger?.Info($"Requesting subscribe for {BroadcastDeviceListChanged.EventCode}."); request.AddSubscription(BroadcastDeviceListChanged); }
            if(auracastSourceFound) { _logger?.Info($"Requesting subscribe for {AuracastSourceFound.EventCode}."); request.AddSubscription(AuracastSourceFound); }
            if(auracastStatusChanged) { _logger?.Info($"Requesting subscribe for {AuracastStatusChanged.EventCode}."); request.AddSubscription(AuracastStatusChanged); }
            // With every flag false, the method returns before taking the lock, so no command is
            // sent.
            if (!request.HasAny) { return; }
            // The same lock is passed to every child manager, so a batched commit and
            // single-manager commits never overlap.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets all eight flags to true, so managers that were never created are built during this
        /// call.
        /// </summary>
        public Task SubscribeAllAsync()
        {
            return SubscribeManyAsync(statusChanged: true, controlsChanged: true, ancsPing: true, testResult: true, blePairedDeviceListChanged: true, broadcastDeviceListChanged: true, auracastSourceFound: true, auracastStatusChanged: true);
        }

        /// <summary>
        /// Same flow as SubscribeManyAsync, but the request is built with false to unsubscribe the
        /// selected codes.
        /// </summary>
        public async Task UnsubscribeManyAsync(bool statusChanged = default, bool controlsChanged = default, bool ancsPing = default, bool testResult = default, bool blePairedDeviceListChanged = default, bool broadcastDeviceListChanged = default, bool auracastSourceFound = default, bool auracastStatusChanged = default)
        {
            var request = new EnsManagerSubscriptionRequest<RFGroupEventCode>(SubscribeEventGroupIds.RF, false, _subscribeCommand, _logger);
            if(statusChanged) { _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}."); request.AddSubscription(StatusChanged); }
            if(controlsChanged) { _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}."); request.AddSubscription(ControlsChanged); }
            if(ancsPing) { _logger?.Info($"Requesting unsubscribe for {AncsPing.EventCode}."); request.AddSubscription(AncsPing); }
            if(testResult) { _logger?.Info($"Requesting unsubscribe for {TestResult.EventCode}."); request.AddSubscription(TestResult); }
            if(blePairedDeviceListChanged) { _logger?.Info($"Requesting unsubscribe for {BlePairedDeviceListChanged.EventCode}."); request.AddSubscription(BlePairedDeviceListChanged); }
            if(broadcastDeviceListChanged) { _logger?.Info($"Requesting unsubscribe for {BroadcastDeviceListChanged.EventCode}."); request.AddSubscription(BroadcastDeviceListChanged); }
            if(auracastSourceFound) { _logger?.Info($"Requesting unsubscribe for {AuracastSourceFound.EventCode}."); request.AddSubscription(AuracastSourceFound); }
            if(auracastStatusChanged) { _logger?.Info($"Requesting unsubscribe for {AuracastStatusChanged.EventCode}."); request.AddSubscription(AuracastStatusChanged); }
            // Returning early when nothing is selected avoids both taking the lock and sending an
            // empty request.
            if (!request.HasAny) { return; }
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Selects every RF code, which also creates any manager that has not been created yet.
        /// </summary>
        public Task UnsubscribeAllAsync()
        {
            return UnsubscribeManyAsync(statusChanged: true, controlsChanged: true, ancsPing: true, testResult: true, blePairedDeviceListChanged: true, broadcastDeviceListChanged: true, auracastSourceFound: true, auracastStatusChanged: true);
        }

        /// <summary>
        /// LazyInit receives the backing field by reference together with a factory that builds the
        /// manager from the shared command, notifier, lock and logger.
        /// </summary>
        public IRfStatusChangedEventManager StatusChanged => ThreadSafe.LazyInit(ref _rfStatusChangedEventManager, () => new RfStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        public IRfControlsChangedEventManager ControlsChanged => ThreadSafe.LazyInit(ref _rfControlsChangedEventManager, () => new RfControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        public IRfAncsPingEventManager AncsPing => ThreadSafe.LazyInit(ref _rfAncsPingEventManager, () => new RfAncsPingEventManager(_subscribeCommand, _notifier, _lock, _logger));

        public IRfTestResultEventManager TestResult => ThreadSafe.LazyInit(ref _rfTestResultEventManager, () => new RfTestResultEventManager(_subscribeCommand, _notifier, _lock, _logger));

        public IRfBlePairedDeviceListChangedEventManager BlePairedDeviceListChanged => ThreadSafe.LazyInit(ref _rfBlePairedDeviceListChangedEventManager, () => new RfBlePairedDeviceListChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        public IRfBroadcastDeviceListChangedEventManager BroadcastDeviceListChanged => ThreadSafe.LazyInit(ref _rfBroadcastDeviceListChangedEventManager, () => new RfBroadcastDeviceListChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        public IRfAuracastSourceFoundEventManager AuracastSourceFound => ThreadSafe.LazyInit(ref _rfAuracastSourceFoundEventManager, () => new RfAuracastSourceFoundEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <summary>
        /// Like the other properties, this returns the concrete manager typed as its interface, and
        /// later reads return the instance stored in the backing field.
        /// </summary>
        public IRfAuracastStatusChangedEventManager AuracastStatusChanged => ThreadSafe.LazyInit(ref _rfAuracastStatusChangedEventManager, () => new RfAuracastStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
