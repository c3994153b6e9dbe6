using System.Threading;

namespace PRINOZO.Common.ComponentFramework.ThreadSynchronization
{
    /// <summary>
    /// The consumer side of a queue: the event is set whenever an item may be ready, and
    /// TryDequeue takes the next one.
    /// </summary>
    public interface IDequeueOnlySignalingQueue<T>
    {
        AutoResetEvent NewItemAutoResetEvent { get; }

        bool TryDequeue(out T result);
    }
}
