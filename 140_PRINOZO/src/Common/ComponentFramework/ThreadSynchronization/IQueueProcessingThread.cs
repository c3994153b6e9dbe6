using System;

namespace PRINOZO.Common.ComponentFramework.ThreadSynchronization
{
    /// <summary>
    /// Runs the processing action over a queue whenever the queue signals new items.
    /// </summary>
    public interface IQueueProcessingThread<T>
    {
        void Start(IDequeueOnlySignalingQueue<T> queue, Action<IDequeueOnlySignalingQueue<T>> processItems, Action<Exception> exceptionHandler);
    }
}
