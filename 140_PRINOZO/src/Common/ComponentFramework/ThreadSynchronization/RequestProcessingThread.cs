using System;
using System.Threading;

namespace PRINOZO.Common.ComponentFramework.ThreadSynchronization
{
    /// <summary>
    /// Background thread that runs the processing action whenever the request event is set, and
    /// also each time the timeout passes without one, so requests left waiting are picked up; an
    /// exception from the action goes to the handler and the thread keeps waiting. Dispose stops
    /// the thread and waits for it at most the same timeout.
    /// </summary>
    public class RequestProcessingThread : IRequestProcessingThread
    {
        private readonly TimeSpan _timeout;
        private readonly WaitHandle _requestEvent;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private Thread _thread;
        private volatile bool _disposed;

        public RequestProcessingThread(string name, TimeSpan timeout, WaitHandle requestEvent)
        {
            Name = name;
            _timeout = timeout;
            _requestEvent = requestEvent ?? throw new ArgumentNullException(nameof(requestEvent));
        }

        public string Name { get; }

        public bool IsCurrentThread => _thread != null && Thread.CurrentThread == _thread;

        public void Start(Action processRequests, Action<Exception> exceptionHandler)
        {
            if (_thread != null)
            {
                throw new InvalidOperationException($"The thread {Name} has already been started.");
            }

            _thread = new Thread(() => Run(processRequests, exceptionHandler)) { Name = Name, IsBackground = true };
            _thread.Start();
        }

        private void Run(Action processRequests, Action<Exception> exceptionHandler)
        {
            var handles = new[] { _stopEvent, _requestEvent };
            // A thread disposed while running the action (from it, or past the join's timeout) stops
            // before it waits again on the handles Dispose and the owner close.
            while (!_disposed && WaitHandle.WaitAny(handles, _timeout) != 0)
            {
                try
                {
                    processRequests();
                }
                catch (Exception e)
                {
                    exceptionHandler?.Invoke(e);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (disposing)
            {
                _stopEvent.Set();
                if (_thread != null && !IsCurrentThread)
                {
                    _thread.Join(_timeout);
                }

                _stopEvent.Dispose();
            }
        }
    }
}
