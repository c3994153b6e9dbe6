/*
 * Adapts a DispatcherOperation to IAsyncResult, so callers can block on AsyncWaitHandle until the
 * queued delegate finishes. The operation itself serves as AsyncState.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// IAsyncResult implementation to wrap a Dispatcher operation.
    /// </summary>
    internal class DispatcherAsyncResult : IAsyncResult
    {
        private readonly DispatcherOperation _dispatcherOperation;
        private readonly object _waitHandleLock = new object();
        private ManualResetEvent _waitHandle;

        public DispatcherAsyncResult(DispatcherOperation dispatcherOperation)
        {
            _dispatcherOperation = dispatcherOperation;
            _dispatcherOperation.Completed += DispatcherOperation_Completed;
        }

        public object AsyncState
        {
            get
            {
                return _dispatcherOperation;
            }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (_waitHandleLock)
                {
                    if (_waitHandle == null)
                    {
                        // The handle is created lazily and starts signaled if the operation has
                        // already finished. Together with the lock in
                        // DispatcherOperation_Completed, this means a waiter never misses
                        // completion, whichever comes first.
                        _waitHandle = new ManualResetEvent(IsCompleted);
                    }
                }

                return _waitHandle;
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                return false;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return _dispatcherOperation.Status == DispatcherOperationStatus.Completed;
            }
        }

        ~DispatcherAsyncResult()
        {
            _waitHandle?.Dispose();
        }

        private void DispatcherOperation_Completed(object sender, EventArgs e)
        {
            // Unsubscribed so the handler runs once. Set applies only if a handle was already
            // requested; a later request builds the handle signaled.
            _dispatcherOperation.Completed -= DispatcherOperation_Completed;
            lock (_waitHandleLock)
            {
                _waitHandle?.Set();
            }
        }
    }
}
