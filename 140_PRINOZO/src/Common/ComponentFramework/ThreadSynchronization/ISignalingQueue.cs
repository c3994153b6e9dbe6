using System;

namespace PRINOZO.Common.ComponentFramework.ThreadSynchronization
{
    /// <summary>
    /// A queue that sets its new-item event on every enqueue.
    /// </summary>
    public interface ISignalingQueue<T> : IDequeueOnlySignalingQueue<T>, IDisposable
    {
        void Enqueue(T item);
    }
}
