using System;
using System.Threading;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A class that provides a timer for which the timer duration can manually be re-armed.
    /// </summary>
    /// <typeparam name="T">The state type.</typeparam>
    public sealed class ManualRearmTimer<T> : IManualRearmTimer<T>
    {
        private readonly Timer _timer;
        private readonly ICategorizedLogger _log;

        /// <summary>
        /// Constructs an instance of <see cref="ManualRearmTimer{T}"/>.
        /// </summary>
        /// <param name="state">The state that is provided to the consumer at timeout.</param>
        /// <param name="log">The optional logger.</param>
        public ManualRearmTimer(T state, ICategorizedLogger log = null)
        {
            // Created disarmed, with an infinite due time and no period. Nothing fires until
            // Change is called.
            _timer = new Timer(
                TimerElapsed,
                state,
                Timeout.InfiniteTimeSpan,
                Timeout.InfiniteTimeSpan);

            _log = log;
        }

        /// <summary>
        /// The event that is raised when the timer elapses.
        /// </summary>
        public event EventHandler<T> Elapsed;

        /// <summary>
        /// Sets a new elapsed time for the timer.
        /// </summary>
        /// <param name="dueTime">The amount of time to elapsed by the timer.</param>
        public void Change(TimeSpan dueTime)
        {
            // A single shot. Each call replaces the pending due time, so repeated calls push the
            // timeout back. Infinite disarms the timer.
            _timer.Change(dueTime, Timeout.InfiniteTimeSpan);
        }

        private void TimerElapsed(object state)
        {
            try
            {
                // The boxed state is unboxed to T. For a null state, handlers receive default(T).
                if (state is T nonNullState)
                {
                    Elapsed?.Invoke(this, nonNullState);
                }
                else if (state == null)
                {
                    Elapsed?.Invoke(this, default(T));
                }
            }
            catch (Exception e)
            {
                _log?.Error($"In ManualRearmTimer, {e.Message} was thrown by the Elapsed event handler.", e);
            }
        }

        /// <summary>
        /// Releases the resources used to run the timer.
        /// </summary>
        public void Dispose()
        {
            // Clearing the handlers first makes a callback that is already running or queued
            // invoke nothing after disposal.
            Elapsed = null;
            _timer.Dispose();
        }
    }
}
