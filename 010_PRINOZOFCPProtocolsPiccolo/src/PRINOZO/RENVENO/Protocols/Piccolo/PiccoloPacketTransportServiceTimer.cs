using PRINOZO.Common.Logging;
using System;
using System.Collections.Concurrent;
using static System.FormattableString;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;
using System.Threading;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public sealed class PiccoloPacketTransportServiceTimer : IDisposable
    {
        #region fields

        private static readonly TimeSpan _defaultMinimumRearmDuration = TimeSpan.FromMilliseconds(250.0);
        private readonly IManualRearmTimer<PiccoloServiceType> _timer;
        private readonly ConcurrentDictionary<PiccoloServiceType, ServiceResponseStatus> _packetTransportResponseStatuses;
        private readonly TimeSpan _interPacketTimeout;
        private readonly TimeSpan _slightlyShorterInterpacketTimeout;
        private readonly TimeSpan _minimumRearmDuration;

        private readonly ICategorizedLogger _logger;
        private readonly int _piccoloSessionId;

        private bool _disposed;
        #endregion

        #region c-tors

        public PiccoloPacketTransportServiceTimer(ConcurrentDictionary<PiccoloServiceType, ServiceResponseStatus> packetTransportResponseStatuses,
            PiccoloServiceType piccoloServiceType, TimeSpan interPacketTimeout, ICategorizedLogger logger,
            int piccoloSessionId,
            IManualRearmTimer<PiccoloServiceType> timerOverride = null,
            TimeSpan? minimumRearmDuration = null)
        {
            _packetTransportResponseStatuses = packetTransportResponseStatuses.ThrowIfNull(nameof(packetTransportResponseStatuses));

            // An infinite timeout is Timeout.InfiniteTimeSpan, which is -1 ms. Without this
            // mapping it would be rejected as negative by the check below.
            if (interPacketTimeout == Timeout.InfiniteTimeSpan) interPacketTimeout = TimeSpan.MaxValue; // handle possibility of infinite timeout gracefully
            if (interPacketTimeout < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(interPacketTimeout), "Inter-packet timeout must be non-negative.");
            _interPacketTimeout = interPacketTimeout;

            // Because infinite was mapped to TimeSpan.MaxValue, this product exceeds the range of
            // a TimeSpan, so FromMilliseconds throws and construction fails. A finite 2 s timeout
            // gives 1.9 s here.
            _slightlyShorterInterpacketTimeout = TimeSpan.FromMilliseconds(_interPacketTimeout.TotalMilliseconds * 0.95);

            _logger = logger.ThrowIfNull(nameof(logger));
            _piccoloSessionId = piccoloSessionId;

            _timer = timerOverride ?? new ManualRearmTimer<PiccoloServiceType>(piccoloServiceType, logger);
            _timer.Elapsed += MarkServiceResponseAsTimedOut;
            
            _minimumRearmDuration = minimumRearmDuration ?? _defaultMinimumRearmDuration;
        }

        #endregion

        #region public methods

        public void Change(TimeSpan dueTime)
        {
            _timer.Change(dueTime);
        }
        #endregion

        #region internal methods

        private void MarkServiceResponseAsTimedOut(object sender, PiccoloServiceType service)
        {
            try
            {
                if (!_packetTransportResponseStatuses.TryGetValue(service, out var status)) return;
                var requestSentTimestamp = status.RequestSentTimestamp;
                // A null send timestamp means the write has not finished, so no timeout is
                // declared and the timer is not re-armed.
                if (requestSentTimestamp == null)
                {
                    _logger.Warn(Invariant($"Piccolo packet transport session ID {_piccoloSessionId} may be using too short of an interpacket timeout value {_interPacketTimeout}. The duration elapsed while a write to service {service} is not yet complete."));
                    return;
                }
                var requestCompletionDuration = DateTimeOffset.UtcNow - requestSentTimestamp.Value;

                // It is possible that the response was received but never removed from the request dictionary.
                // Need to not declare the transaction timed out prematurely in this case, and instead we should
                // use the time between the request being sent to the remote and the corresponding response being
                // received instead.
                var lastRequestResponseCommunicationDuration = DateTimeOffset.UtcNow - status.LastRequestResponseCommunicationTimestamp;

                // Takes the shorter of the two elapsed times. If a response arrived after the
                // request was sent, the time since that exchange counts instead of the full wait.
                // For example, a request sent 3 s ago with the last exchange 0.5 s ago uses 0.5 s.
                var effectiveDuration = lastRequestResponseCommunicationDuration < requestCompletionDuration
                    ? lastRequestResponseCommunicationDuration
                    : requestCompletionDuration;

                // Assume that the inter packet timeout has been completely used up and
                // rearm for a minimum duration to ensure that this timer gets called again quickly to
                // defensively work around a potential deadlock / safety net.
                var rearmDuration = _interPacketTimeout - effectiveDuration;

                // Give the request a chance to complete before declaring  it timed out.
                if (effectiveDuration >= _slightlyShorterInterpacketTimeout)
                {
                    // TrySetException returns false when the task already completed, faulted or
                    // was cancelled, so a request that has finished is never failed a second time.
                    if (status.ResponseReceptionTask.TrySetException(new PiccoloInterPacketTimeoutException(service, _interPacketTimeout, null)))
                    {
                        _logger.Error(Invariant($"Communication timeout: No Piccolo transport packet was received by PiccoloPacketTransport session {_piccoloSessionId} from the aid within {_interPacketTimeout} seconds for a Piccolo command being executed on {service} service."));
                    }
                    else
                    {
                        _logger.Warn(Invariant($"Piccolo packet transport session ID {_piccoloSessionId} may be using too short of an interpacket timeout value, currently {_interPacketTimeout}. The duration elapsed after {effectiveDuration} but the request completed."));
                    }

                    // No re-arm after a timeout decision, so the timer stays idle until Change is
                    // called again.
                    return;
                }

                // Clamping keeps a tiny or negative remainder from re-firing the timer in a tight
                // loop. For example, 2 s minus 1.85 s leaves 150 ms, which is raised to the 250 ms
                // default.
                if (rearmDuration < _minimumRearmDuration) rearmDuration = _minimumRearmDuration;
                
                try
                {
                    Change(rearmDuration);
                }
                // It is possible that the transmission has completed while this code was executing.
                // No further action is required in this case.
                catch (ObjectDisposedException) { }
            }
            catch
            {
                _logger.Error(Invariant($"Something went wrong in PiccoloPacketTransport session {_piccoloSessionId} while trying to set an exception on the pending task."));
            }
        }
        #endregion

        #region disposal

        public void Dispose()
        {
            if (_disposed) return;
            // The flag is set before teardown so that a second Dispose returns at once, even if
            // the teardown below throws.
            _disposed = true;

            try
            {
                // Detaching first stops a timer callback from reaching this instance while the
                // timer is being disposed.
                _timer.Elapsed -= MarkServiceResponseAsTimedOut;
                _timer.Dispose();
            }
            catch (ObjectDisposedException) { }
        }
        #endregion
    }
}
