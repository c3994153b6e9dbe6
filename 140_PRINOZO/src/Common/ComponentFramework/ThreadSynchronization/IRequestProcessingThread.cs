using System;

namespace PRINOZO.Common.ComponentFramework.ThreadSynchronization
{
    /// <summary>
    /// A named thread that runs a processing action each time its request event is set.
    /// </summary>
    public interface IRequestProcessingThread : IDisposable
    {
        string Name { get; }

        bool IsCurrentThread { get; }

        void Start(Action processRequests, Action<Exception> exceptionHandler);
    }
}
