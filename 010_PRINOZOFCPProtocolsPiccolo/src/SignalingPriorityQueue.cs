/*
 * Keeps one concurrent queue of work items per service and hands items out in service priority
 * order, holding back items whose service the status notifier reports as running. Enqueue sets
 * NewItemAutoResetEvent, and a consumer waiting on it then calls TryDequeue. When a service
 * finishes, the notifier's completion event sets the event again if items remain, so a waiting
 * consumer retries. With concurrent services disallowed, nothing is handed out while any service
 * is active.
 */
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class SignalingPriorityQueue<T> : ISignalingPriorityQueue<T>, IDequeueOnlySignalingQueue<T>, IDisposable
    {
        private readonly IReadOnlyStatusNotifier _notifier;
        private readonly IReadOnlyList<PiccoloServiceType> _servicePriority;
        private readonly IDictionary<PiccoloServiceType, ConcurrentQueue<T>> _queues;
        private readonly bool _allowConcurrentServices;
        private bool _disposed;

        public SignalingPriorityQueue(IReadOnlyList<PiccoloServiceType> servicePriority, ICategorizedLogger logger, IReadOnlyStatusNotifier notifier = null, bool allowConcurrentServices = true)
        {
            _allowConcurrentServices = allowConcurrentServices;
            _notifier = notifier ?? new StatusNotifier(logger);
            _servicePriority = servicePriority.ThrowIfNull(nameof(servicePriority));
            // Each listed service gets its own queue. A service listed twice makes Dictionary.Add
            // throw, and Enqueue rejects services that are not listed.
            _queues = new Dictionary<PiccoloServiceType, ConcurrentQueue<T>>(servicePriority.Count);
            for (int i = 0; i < servicePriority.Count; ++i)
            {
                _queues.Add(servicePriority[i], new ConcurrentQueue<T>());
            }

            _notifier.ServiceExecutionCompleted += OnServiceExecutionCompleted;
        }

        /// <summary>
        /// Auto-reset means each Set releases a single waiter and then clears. Several Enqueue
        /// calls made before a wait therefore release only one wait.
        /// </summary>
        public AutoResetEvent NewItemAutoResetEvent { get; } = new AutoResetEvent(false);

        public void Enqueue(PiccoloServiceType service, T item)
        {
            if (!_queues.TryGetValue(service, out ConcurrentQueue<T> serviceQueue))
            {
                string serviceNames = string.Join(", ", _servicePriority);
                throw new ArgumentOutOfRangeException(nameof(service), $"Unknown service {service}. Only the following services are supported: {serviceNames}.");
            }

            serviceQueue.Enqueue(item);
            NewItemAutoResetEvent.Set();
        }

        public bool TryDequeue(out T result)
        {
            if (_allowConcurrentServices)
            {
                // Scans from the highest priority down and skips any active service. For example,
                // with priority [A, B], A active and both queues non-empty, B's item is returned.
                for (int i = 0; i < _servicePriority.Count; ++i)
                {
                    PiccoloServiceType service = _servicePriority[i];
                    if (!_notifier.IsActive(service) && _queues[service].TryDequeue(out result))
                    {
                        return true;
                    }
                }
            }
            else if (!_notifier.IsAnyServiceActive()) 
            {
                 // Takes the first non-empty queue in the order the dictionary's Values yields
                 // them. The IsEmpty check and TryDequeue are separate steps, so another consumer
                 // can empty the queue in between, and then this returns false.
                 ConcurrentQueue<T> item = _queues.Values.FirstOrDefault(x => !x.IsEmpty);
                if (item != null && item.TryDequeue(out result))
                {
                    return true;
                }
            }

            result = default;
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (_disposed) { return; }
            _disposed = true;

            if (disposing)
            {
                NewItemAutoResetEvent?.Dispose();
                _notifier.ServiceExecutionCompleted -= OnServiceExecutionCompleted;
            }
        }

        private void OnServiceExecutionCompleted(object sender, ServiceExecutionCompletedEventArgs e)
        {
            if (!_allowConcurrentServices)
            {
                // Since we don't allow concurrent services on the same wired line, we can hit the issue where a service completes and it is last one
                // to be queued up but another service was blocked from being dequeued before the actual service execution completion event, which blocked forever.
                // Therefore, what we basically do here is to check if there are any items present within any queue and signal to try again, do it forever.
                if (_queues.Values.Any(x => !x.IsEmpty))
                {
                    NewItemAutoResetEvent.Set();
                }
            }
            else
            {
                // In concurrent mode, the finished service could only have held back items in its
                // own queue, so only that queue is checked.
                if (_queues.TryGetValue(e.Service, out ConcurrentQueue<T> serviceQueue) && !serviceQueue.IsEmpty)
                {
                    NewItemAutoResetEvent.Set();
                }
            }
        }
    }
}
