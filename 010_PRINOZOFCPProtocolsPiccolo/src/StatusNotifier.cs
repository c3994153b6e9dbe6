/*
 * Tracks an active flag per service in a concurrent dictionary and raises
 * ServiceExecutionCompleted when a service goes from active to inactive. A service that was never
 * marked counts as inactive.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class StatusNotifier : IStatusNotifier, IReadOnlyStatusNotifier
    {
        private readonly ICategorizedLogger _logger;
        private readonly ConcurrentDictionary<PiccoloServiceType, bool> _serviceStatus = new ConcurrentDictionary<PiccoloServiceType, bool>(); // Key = service, Value = is active
        
        public StatusNotifier(ICategorizedLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        public bool IsActive(PiccoloServiceType service)
        {
            return _serviceStatus.TryGetValue(service, out bool isActive) && isActive;
        }

        public bool IsAnyServiceActive()
        {
            // Reads a snapshot of the flags. Services marked inactive stay in the dictionary as
            // false, so they are not counted.
            return _serviceStatus.Values.Contains(true);
        }

        public void MarkAsActive(PiccoloServiceType service)
        {
            _serviceStatus.AddOrUpdate(service, true, (key, prev) => true);
        }

        public void MarkAsInactive(PiccoloServiceType service)
        {
            if (_serviceStatus.TryGetValue(service, out bool isActive))
            {
                // TryUpdate succeeds only while the stored flag is still true, so if two callers
                // race, only one raises the event. The event runs synchronously on the caller's
                // thread.
                if (_serviceStatus.TryUpdate(service, false, true))
                {
                    ServiceExecutionCompleted?.Invoke(this, new ServiceExecutionCompletedEventArgs(service));
                }
                else
                {
                    _logger.Error($"Could not mark service '{service}' as inactive. The service was already inactive.");
                }
            }
            else
            {
                // Reached when the service was never marked active.
                _logger.Error($"Could not retrieve the current status of the service '{service}'.");
            }
        }

        public event EventHandler<ServiceExecutionCompletedEventArgs> ServiceExecutionCompleted;
    }
}
