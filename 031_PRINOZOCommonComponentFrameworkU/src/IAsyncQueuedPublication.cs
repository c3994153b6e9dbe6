using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Publishes queued items to a callback one at a time, away from the publishing thread.
    /// </summary>
    public interface IAsyncQueuedPublication<T> : IDisposable, IAsyncDisposable
    {
        void PublishItem(T item);

        Task PublishItemAsync(T item, CancellationToken cancellationToken = default);
    }
}
