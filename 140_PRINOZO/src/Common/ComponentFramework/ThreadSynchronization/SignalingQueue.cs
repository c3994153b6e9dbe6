using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PRINOZO.Common.ComponentFramework.ThreadSynchronization
{
    /// <summary>
    /// First-in first-out queue for any number of producers; each enqueue sets the auto-reset
    /// event, so a waiting consumer wakes and drains with TryDequeue.
    /// </summary>
    public class SignalingQueue<T> : ISignalingQueue<T>
    {
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();

        public AutoResetEvent NewItemAutoResetEvent { get; } = new AutoResetEvent(false);

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
            NewItemAutoResetEvent.Set();
        }

        public bool TryDequeue(out T result)
        {
            return _queue.TryDequeue(out result);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                NewItemAutoResetEvent.Dispose();
            }
        }
    }
}
