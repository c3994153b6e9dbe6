/*
 * Groups the three DFU event managers so callers can subscribe or unsubscribe several of them in
 * one committed request. Each child is built lazily on first property access with this object's
 * subscribe command, notifier, lock and logger. All three therefore share one AsyncLock, and their
 * own single commits wait on the same lock as the batch commits here. SubscribeManyAsync and
 * UnsubscribeManyAsync add the chosen children to one DFU-group request and commit it under that
 * lock, skipping it entirely when nothing is chosen. ResetState passes through to whichever
 * children exist.
 */
#region Using Statements
using System.Threading.Tasks;
using Nito.AsyncEx;
using PRINOZO.Common.Logging;
#endregion

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class DfuEventsManager : IDfuEventsManager
    {
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Child fields stay null until the matching property is read, which is why ResetState uses
        /// null-conditional calls.
        /// </summary>
        private DfuStatusChangedEventManager _dfuStatusChangedEventManager;
        
        private DfuControlsChangedEventManager _dfuControlsChangedEventManager;
        
        private DfuRequestCompletedEventManager _dfuRequestCompletedEventManager;
        
        public DfuEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier, 
            AsyncLock asyncLock, 
            ICategorizedLogger logger)
        {
            // A null command, notifier or lock is rejected at construction; the logger may be
            // null, which the ?. calls on it allow.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }
        
        public void ResetState()
        {
            // Calling ResetState on the fields rather than the properties avoids creating children
            // that were never used.
            _dfuStatusChangedEventManager?.ResetState();
            _dfuControlsChangedEventManager?.ResetState();
            _dfuRequestCompletedEventManager?.ResetState();
        }

        /// <summary>
        /// Every flag defaults to false, so a call with no arguments builds an empty request and
        /// returns without locking.
        /// </summary>
        public async Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false, bool requestCompleted = false)
        {
            var request = new EnsManagerSubscriptionRequest<DFUGroupEventCode>(SubscribeEventGroupIds.DFU, true, _subscribeCommand, _logger);
            
            if (statusChanged) 
            { 
                // Reading StatusChanged here creates that child if needed; the log line is written
                // before the commit, so it does not show that the commit succeeded.
                _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}."); 
                // The property type is the event-specific interface, so it is cast to the counter
                // interface that AddSubscription takes.
                request.AddSubscription((IEnsSubscriptionCounter<DFUGroupEventCode>)StatusChanged); 
            }
                
            if (controlsChanged) 
            { 
                _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}."); 
                request.AddSubscription((IEnsSubscriptionCounter<DFUGroupEventCode>)ControlsChanged); 
            }
                
            if (requestCompleted) 
            { 
                _logger?.Info($"Requesting subscribe for {RequestCompleted.EventCode}."); 
                request.AddSubscription((IEnsSubscriptionCounter<DFUGroupEventCode>)RequestCompleted); 
            }

            if (!request.HasAny) return;

            // The lock is awaited only once the request has entries, and it covers just the
            // commit.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public Task SubscribeAllAsync()
        {
            // Equivalent to passing true for all three flags, so every child is created if it does
            // not yet exist.
            return SubscribeManyAsync(true, true, true);
        }

        public async Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false, bool requestCompleted = false)
        {
            var request = new EnsManagerSubscriptionRequest<DFUGroupEventCode>(SubscribeEventGroupIds.DFU, false, _subscribeCommand, _logger);
            
            if (statusChanged) 
            { 
                _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}."); 
                request.AddSubscription((IEnsSubscriptionCounter<DFUGroupEventCode>)StatusChanged); 
            }
                
            if (controlsChanged) 
            { 
                _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}."); 
                request.AddSubscription((IEnsSubscriptionCounter<DFUGroupEventCode>)ControlsChanged); 
            }
                
            if (requestCompleted) 
            { 
                _logger?.Info($"Requesting unsubscribe for {RequestCompleted.EventCode}."); 
                request.AddSubscription((IEnsSubscriptionCounter<DFUGroupEventCode>)RequestCompleted); 
            }

            if (!request.HasAny) return;

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await request.CommitAsync().ConfigureAwait(false);
            }
        }

        public Task UnsubscribeAllAsync()
        {
            return UnsubscribeManyAsync(true, true, true);
        }
        
        public IDfuStatusChangedEventManager StatusChanged => ThreadSafe.LazyInit(ref _dfuStatusChangedEventManager, () => new DfuStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        
        public IDfuControlsChangedEventManager ControlsChanged => ThreadSafe.LazyInit(ref _dfuControlsChangedEventManager, () => new DfuControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        
        public IDfuRequestCompletedEventManager RequestCompleted => ThreadSafe.LazyInit(ref _dfuRequestCompletedEventManager, () => new DfuRequestCompletedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        
    }
}
