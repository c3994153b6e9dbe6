using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using ProFit.Framework.Components;

namespace ProFit.Host.Common;

/// <summary>
/// This class is used to get a <see cref="System.Windows.Threading.Dispatcher"/> reference to invoke methods on managed by behind-the-scenes-model-code.<br/>
/// </summary>
internal class BeginInvokeProxy : IBeginInvoke
{
    #region Fields

    private readonly object _lockObject = new();
    private readonly int _originatingThreadId;
    private readonly List<KeyValuePair<Delegate, object[]>> _pendingInvocations = new();
    private bool _areMessagesAborted;

    private System.Windows.Threading.Dispatcher? _dispatcher;

    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// The constructing thread counts as the UI thread; InvokeRequired and SetDispatcher both
    /// compare against it.
    /// </summary>
    public BeginInvokeProxy() => this._originatingThreadId = Thread.CurrentThread.ManagedThreadId;

    #endregion Constructors and Destructors

    #region Public Properties

    public bool InvokeRequired => this._originatingThreadId != Thread.CurrentThread.ManagedThreadId;

    #endregion Public Properties

    public void SetDispatcher(System.Windows.Threading.Dispatcher dispatcher)
    {
        if (this.InvokeRequired)
        { throw new InvalidOperationException("The dispatcher must be set from the originating thread!"); }

        if (this._dispatcher is not null)
        { throw new InvalidOperationException("The dispatcher can only be set once!"); }

        // The queue is flushed under the same lock that BeginInvokeImpl takes, so no call can be
        // queued after the flush and then stay stranded.
        lock (this._lockObject)
        {
            this._dispatcher = dispatcher;

            var logger = BasicLogManager.GetLogger(typeof(BeginInvokeProxy));
            logger.Info(string.Format(CultureInfo.InvariantCulture, "Re-BeginInvoking {0} delegates on the form", this._pendingInvocations.Count));

            // Queued delegates are posted in the order they arrived.
            foreach (var pendingInvocation in this._pendingInvocations)
            { this._dispatcher.BeginInvoke(pendingInvocation.Key, pendingInvocation.Value); }

            this._pendingInvocations.Clear();
        }
    }

    /// <inheritdoc cref="IBeginInvoke.InvokeNow{T}(Func{T})" />
    public T? InvokeNow<T>(Func<T> method)
    {
        var result = default(T);

        this.BeginInvokeImpl(false, new Action(() => result = method.Invoke()))?
            .AsyncWaitHandle.WaitOne();

        return result;
    }

    /// <inheritdoc />
    public void InvokeNow(Action method) => this.BeginInvokeImpl(false, method)?.AsyncWaitHandle.WaitOne();

    /// <inheritdoc />
    public IAsyncResult BeginInvoke(Action method) => this.BeginInvokeImpl(true, method);

    /// <inheritdoc />
    public void AbortMessages() => this._areMessagesAborted = true;

    /// <param name="method">The delegate to begin invoke</param>
    /// <param name="args">The arguments of the delegate to begin invoke</param>
    /// <inheritdoc cref="IBeginInvoke.BeginInvoke(Action)" />
    private IAsyncResult? BeginInvokeImpl(bool alwaysInvoke, Delegate method, params object?[] args)
    {
        // On the originating thread a non-forced call runs inline. The Task only wraps the result
        // so callers can wait on it uniformly.
        if (!this.InvokeRequired && !alwaysInvoke)
        {
            // This is not really an async result and it is already invoked
            return Task.FromResult(method.DynamicInvoke(args));
        }

        if (this._dispatcher is not null)
        {
            // Once shutdown has started this returns null, so InvokeNow returns without waiting
            // and nothing runs.
            return this._dispatcher.HasShutdownStarted ? null : new DispatcherAsyncResult(this.BeginInvokeSafely(method, args));
        }

        // Until SetDispatcher runs, calls are queued and null is returned. InvokeNow then does not
        // block, and InvokeNow<T> yields default(T).
        lock (this._lockObject)
        {
            // Check for dispatcher once again, since it may be instantiated in the meantime
            if (this._dispatcher is not null)
            { return new DispatcherAsyncResult(this.BeginInvokeSafely(method, args)); }

            BasicLogManager.GetLogger(typeof(BeginInvokeProxy)).Info(string.Format(CultureInfo.InvariantCulture, "BeginInvoking {0}.{1}", (method.Target?.GetType() ?? method.Method.DeclaringType)?.Name, method.Method.Name));

            // Since the dispatcher is not yet available, we "pause" the messages until it becomes available.
            // This is needed when messages are sent prior to the construction of the physical form, e.g. during the loading of all plugins/pages.
            this._pendingInvocations.Add(new(method, args));
            return null;
        }
    }

    private System.Windows.Threading.DispatcherOperation BeginInvokeSafely(Delegate method, object?[] args) =>
        this._dispatcher!.BeginInvoke(new Func<object?>(() =>
            {
                // Checked when the delegate actually runs, so an abort or shutdown after posting
                // still skips it.
                if (this._areMessagesAborted || this._dispatcher!.HasShutdownStarted)
                { return null; }

                return method.DynamicInvoke(args);
            })
        );
}
