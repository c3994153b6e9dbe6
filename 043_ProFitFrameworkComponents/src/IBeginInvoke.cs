/*
 * Lets callers check whether marshalling is needed, then run delegates synchronously or
 * asynchronously.
 */
using System;

namespace ProFit.Framework.Components
{
    public interface IBeginInvoke
    {
        bool InvokeRequired { get; }
        T InvokeNow<T>(Func<T> method);
        void InvokeNow(Action method);
        IAsyncResult BeginInvoke(Action method);
    }
}
