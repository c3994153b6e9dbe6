using System;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// A task queue that owns resources and must be disposed.
    /// </summary>
    public interface IDisposableTaskQueue : ITaskQueue, IDisposable
    {
    }
}
