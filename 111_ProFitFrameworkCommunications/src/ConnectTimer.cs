using PRINOZO.Common.Extensions.System;
using System;
using System.Threading;

namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Timer for the connection timeout that can be paused and resumed through the communications UI.
    /// </summary>
    public class ConnectTimer : IDisposable
    {
        private readonly ICommunicationsUI _commUI;
        private readonly object _connectTimerLock = new();
        private TimeSpan _elapsed = TimeSpan.Zero;
        private readonly TimeSpan _timeoutDuration;
        private readonly Timer _connectTimer;
        private DateTime? _startTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectTimer"/> class and starts it unless the timeout is paused.
        /// </summary>
        /// <param name="commUI">The communications UI that pauses and resumes the timeout.</param>
        /// <param name="callback">Called when the timeout has elapsed.</param>
        /// <param name="timeoutDuration">The duration of the timeout.</param>
        public ConnectTimer(ICommunicationsUI commUI, TimerCallback callback, TimeSpan timeoutDuration)
        {
            _commUI = commUI.ThrowIfNull(nameof(commUI));
            _timeoutDuration = timeoutDuration;
            // The subscription and the first start are made under the lock so that a pause event
            // arriving meanwhile can't act on a half-built timer.
            lock (_connectTimerLock)
            {
                _commUI.PauseConnectTimeoutChanged += CommUI_PauseConnectTimeoutChanged;

                bool isPaused = _commUI.PauseConnectTimeout;
                _startTime = isPaused ? null : DateTime.Now;

                // A one-shot timer: the period is infinite, so the callback fires at most once per
                // arm.
                _connectTimer = new Timer(callback, null, isPaused ? Timeout.InfiniteTimeSpan : _timeoutDuration, Timeout.InfiniteTimeSpan);
            }
        }

        private void CommUI_PauseConnectTimeoutChanged(object? sender, bool isPaused)
        {
            lock (_connectTimerLock)
            {
                if (isPaused)
                {
                    // With a 30 s timeout, running 10 s then pausing gives an elapsed time of 10
                    // s, and resuming re-arms the timer for the remaining 20 s.
                    if (_startTime != null)
                    {
                        _elapsed += DateTime.Now - _startTime.Value;
                    }
                    _connectTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    _startTime = DateTime.Now;
                    // If the elapsed time has reached the timeout, the due time is clamped to zero,
                    // as Timer.Change throws on a negative value other than infinite.
                    TimeSpan remaining = _timeoutDuration - _elapsed;
                    _connectTimer.Change(remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the communications UI and disposes the timer.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe before disposing, so that a pause change arriving afterwards won't call
            // Change on a disposed timer.
            _commUI.PauseConnectTimeoutChanged -= CommUI_PauseConnectTimeoutChanged;
            _connectTimer.Dispose();
        }
    }
}
