/*
 * Defines calls that run delegates on a dispatcher thread, either right away with a result or
 * queued, optionally at a chosen priority.
 */
using System;
using System.Windows.Threading;

namespace ProFit.Resources.GlobalResources
{
    public interface IBeginInvoke
    {
        bool InvokeRequired { get; }

        T InvokeNow<T>(Func<T> method);

        void InvokeNow(Action method);

        IAsyncResult BeginInvoke(Action method);

        DispatcherOperation BeginInvokeWithPriority(DispatcherPriority priority, Action action);
    }
}
