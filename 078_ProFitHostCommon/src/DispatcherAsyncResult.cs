/*
 * Adapts a WPF DispatcherOperation to IAsyncResult so that callers can block on a WaitHandle. The
 * handle is created lazily, already signalled if the operation has finished. Otherwise it is set
 * by the operation's Completed event, and a shared lock keeps creation and signalling from racing.
 */
using System;
using System.Threading;

namespace ProFit.Host.Common;

internal class DispatcherAsyncResult : IAsyncResult
{
    #region Fields

    private readonly System.Windows.Threading.DispatcherOperation _dispatcherOperation;

    private readonly object _waitHandleLock = new();
    private ManualResetEvent? _waitHandle;

    #endregion Fields

    #region Constructors and Destructors

    public DispatcherAsyncResult(System.Windows.Threading.DispatcherOperation dispatcherOperation)
    {
        this._dispatcherOperation = dispatcherOperation;
        dispatcherOperation.Completed += this.DispatcherOperation_Completed;
    }

    /// <summary>
    /// The lazily created event is disposed only here, in the finalizer.
    /// </summary>
    ~DispatcherAsyncResult() => this._waitHandle?.Dispose();

    #endregion Constructors and Destructors

    #region Public Properties

    public object AsyncState => this._dispatcherOperation;

    public WaitHandle AsyncWaitHandle
    {
        get
        {
            lock (this._waitHandleLock)
            {
                // If the operation completed before anyone asked for the handle, the event starts
                // signalled, so WaitOne returns at once.
                this._waitHandle ??= new(this.IsCompleted);
            }

            return this._waitHandle;
        }
    }

    /// <summary>
    /// Always false: work runs through the dispatcher queue, not inline in the call that created
    /// this object.
    /// </summary>
    public bool CompletedSynchronously => false;

    public bool IsCompleted => this._dispatcherOperation.Status is System.Windows.Threading.DispatcherOperationStatus.Completed;

    #endregion Public Properties

    #region Methods

    private void DispatcherOperation_Completed(object? sender, EventArgs e)
    {
        // Unsubscribing after the single completion drops the operation's reference to this
        // object.
        this._dispatcherOperation.Completed -= this.DispatcherOperation_Completed;

        lock (this._waitHandleLock)
        {
            // Null if no handle was requested yet; a later request then sees IsCompleted as true
            // and starts signalled.
            this._waitHandle?.Set();
        }
    }

    #endregion Methods
}
