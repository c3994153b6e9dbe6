using System;
using System.Threading;

namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    /// <summary>
    /// Base for Gallavia operations: it owns the stop signal and serializes state changes under
    /// the tool's shared lock.
    /// </summary>
    public abstract class GallaviaRemOperation : RemOperation
    {
        #region Constructor
        protected GallaviaRemOperation(GallaviaRemTool tool)
        {
            Tool = tool;
        }
        #endregion
        #region Read-Only Properties
        protected GallaviaRemTool Tool { get; }
        /// <summary>
        /// Manual reset keeps the signal set once stopped until OnReset clears it, so every waiting
        /// command sees the stop.
        /// </summary>
        protected ManualResetEvent StopSignal { get; } = new ManualResetEvent(false);
        #endregion
        #region IDisposable
        /// <summary>
        /// Only the stop signal is released here; the tool is shared and is not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            StopSignal.Dispose();
        }
        #endregion
        #region IGallaviaSpeechmapAid - Helpers
        public void OnError(RemToolError error)
        {
            // Signal operation error
            SetError(error);
        }
        #endregion
        #region RemOperation
        /// <summary>
        /// Clears the stop signal before the base reset so a reused operation does not stop at
        /// once.
        /// </summary>
        protected override void OnReset()
        {
            StopSignal.Reset();
            base.OnReset();
        }
        // We can use locks as an extra precaution for the IGallaviaSpeechmapAid IGallaviaSpeechmapServerCommands commands since we have multiple threads trying to send data
        protected override void SetComplete()
        {
            // One lock shared by all operations on the tool, so completion, error and stop from
            // different threads cannot interleave.
            lock (Tool.LockOperationStateChanges)
            {
                base.SetComplete();
            }
        }
        protected override void SetError(RemToolError error)
        {
            lock (Tool.LockOperationStateChanges)
            {
                base.SetError(error);
            }
        }
        protected override void SetStopped()
        {
            lock (Tool.LockOperationStateChanges)
            {
                base.SetStopped();
            }
        }
        #endregion
        #region RemOperation (Protected Helpers)
        /// <summary>
        /// Passes StopSignal so a stop request ends a pending command wait.
        /// </summary>
        protected TResult ExecuteSynchronousCommand<TResult>(string logMessage, Func<bool> commandAction,
            Action<GallaviaRemTool.SynchronousCommand<TResult>> attachCompleteAction,
            Action<GallaviaRemTool.SynchronousCommand<TResult>> detachCompleteAction)
        {
            return Tool.ExecuteSynchronousCommand(logMessage, commandAction, attachCompleteAction, detachCompleteAction, StopSignal);
        }
        #endregion
    }
}
