using System;

namespace PRINOZO.Common.ComponentFramework.ThreadSynchronization
{
    /// <summary>
    /// Processes a queue on one request processing thread, which must wait on the queue's
    /// new-item event; the thread stays owned by whoever created it.
    /// </summary>
    public class SingleThreadedQueueProcessor<T> : IQueueProcessingThread<T>
    {
        private readonly IRequestProcessingThread _thread;

        public SingleThreadedQueueProcessor(IRequestProcessingThread thread)
        {
            _thread = thread ?? throw new ArgumentNullException(nameof(thread));
        }

        public void Start(IDequeueOnlySignalingQueue<T> queue, Action<IDequeueOnlySignalingQueue<T>> processItems, Action<Exception> exceptionHandler)
        {
            _thread.Start(() => processItems(queue), exceptionHandler);
        }
    }
}
