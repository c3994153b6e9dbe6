using System;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// A task queue used for communication that must be started before use.
    /// </summary>
    public interface ICommunicationQueue : IDisposableTaskQueue, ITaskQueue, IDisposable
    {
        /// <summary>
        /// Starts the queue.
        /// </summary>
        /// <returns>This queue instance.</returns>
        ICommunicationQueue Start();

        /// <summary>
        /// Gets a value indicating whether the queue has been started.
        /// </summary>
        bool IsStarted { get; }
    }
}
