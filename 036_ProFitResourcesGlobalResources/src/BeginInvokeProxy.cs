/*
 * Runs delegates on a WPF Dispatcher that is supplied after construction. Calls made on the thread
 * that created the proxy may run inline. Other calls, and every BeginInvoke, go to the dispatcher
 * once SetDispatcher has run, or wait in a list until then. SetDispatcher must be called once,
 * from the creating thread, and it posts the waiting delegates in the order they were queued.
 * AbortMessages makes delegates posted through BeginInvokeSafely return without running.
 */
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ProFit.Resources.GlobalResources
{
    public class BeginInvokeProxy : IBeginInvoke
    {
        private bool _areMessagesAborted;
        /// <summary>
        /// Guards the pending list and the switch of _dispatcher from null, so no delegate can be
        /// added to the list after SetDispatcher has flushed it.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly int _originatingThreadId;
        private readonly List<KeyValuePair<Delegate, object[]>> _pendingInvocations = new List<KeyValuePair<Delegate, object[]>>();
        private Dispatcher _dispatcher;

        public BeginInvokeProxy()
        {
            // InvokeRequired is false only on the thread that constructed the proxy, whether or
            // not that thread owns the dispatcher.
            _originatingThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public void SetDispatcher(Dispatcher dispatcher)
        {
            if (InvokeRequired)
            {
                throw new InvalidOperationException("The dispatcher must be set from the originating thread!");
            }

            if (_dispatcher != null)
            {
                throw new InvalidOperationException("The dispatcher can only be set once!");
            }

            lock (_lockObject)
            {
                _dispatcher = dispatcher;
                BasicLogManager.GetLogger(typeof (BeginInvokeProxy)).Info(string.Format(CultureInfo.InvariantCulture, "Re-BeginInvoking {0} delegates on the form", _pendingInvocations.Count));

                // Each waiting delegate is posted with its saved arguments in queue order. The
                // list is then cleared so none is posted twice.
                foreach (KeyValuePair<Delegate, object[]> invocation in _pendingInvocations)
                {
                    _dispatcher.BeginInvoke(invocation.Key, invocation.Value);
                }

                _pendingInvocations.Clear();
            }
        }

        public bool InvokeRequired
        {
            get
            {
                return _originatingThreadId != Thread.CurrentThread.ManagedThreadId;
            }
        }

        public T InvokeNow<T>(Func<T> method)
        {
            T result = default(T);
            // The lambda writes into a captured local. If the call is queued because no dispatcher
            // is set yet, or refused because shutdown has started, there is nothing to wait on and
            // default(T) is returned.
            IAsyncResult asyncResult = this.BeginInvokeImpl(false, (new Action(() => { result = method(); })));
            if (asyncResult != null)
            {
                asyncResult.AsyncWaitHandle.WaitOne();
            }
            return result;
        }

        public void InvokeNow(Action method)
        {
            IAsyncResult asyncResult = BeginInvokeImpl(false, method);
            if (asyncResult != null)
            {
                asyncResult.AsyncWaitHandle.WaitOne();
            }
        }

        public IAsyncResult BeginInvoke(Action method)
        {
            // Passing true means the delegate is always dispatched or queued, even on the creating
            // thread, so it never runs inline.
            return this.BeginInvokeImpl(true, method);
        }

        public DispatcherOperation BeginInvokeWithPriority(DispatcherPriority priority, Action action)
        {
            // Before SetDispatcher, this uses the calling thread's own
            // Dispatcher.CurrentDispatcher and bypasses the pending list.
            return (_dispatcher ?? Dispatcher.CurrentDispatcher).BeginInvoke(priority, action);
        }

        public void AbortMessages()
        {
            _areMessagesAborted = true;
        }

        private IAsyncResult BeginInvokeImpl(bool alwaysInvoke, Delegate method, params object[] args)
        {
            // On the creating thread with alwaysInvoke false, the delegate runs at once and a
            // completed Task serves as the IAsyncResult. Its exceptions reach the caller wrapped
            // by DynamicInvoke.
            if (!InvokeRequired && !alwaysInvoke)
            {
                return Task.FromResult(method.DynamicInvoke(args));
            }

            Dispatcher dispatcher = _dispatcher;
            if (dispatcher != null)
            {
                if (dispatcher.HasShutdownStarted)
                {
                    return null;
                }

                return new DispatcherAsyncResult(BeginInvokeSafely(method, args));
            }

            lock (_lockObject)
            {
                // Re-check within the lock.
                dispatcher = _dispatcher;
                if (dispatcher != null)
                {
                    return new DispatcherAsyncResult(BeginInvokeSafely(method, args));
                }

                BasicLogManager.GetLogger(typeof (BeginInvokeProxy)).Info(
                    string.Format(CultureInfo.InvariantCulture, "BeginInvoking {0}.{1}", method.Target.GetType().Name, method.Method.Name));
                // A queued delegate gets no IAsyncResult, so callers cannot wait for it;
                // SetDispatcher posts it later.
                _pendingInvocations.Add(new KeyValuePair<Delegate, object[]>(method, args));
                return null;
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity arises from safety checks cut-across the board.")]
        private DispatcherOperation BeginInvokeSafely(Delegate method, object[] args)
        {
            return _dispatcher.BeginInvoke((Func<object>)(() =>
            {
                // Checked when the delegate actually runs, not when it is posted, so AbortMessages
                // also stops work already waiting in the dispatcher queue.
                if (_areMessagesAborted || _dispatcher.HasShutdownStarted)
                {
                    return null;
                }
                return method.DynamicInvoke(args);
            }));
        }
    }
}
