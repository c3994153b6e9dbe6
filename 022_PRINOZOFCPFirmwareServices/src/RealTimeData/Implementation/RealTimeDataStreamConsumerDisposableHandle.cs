/*
 * Wraps a callback in an async-disposable handle. Every DisposeAsync call awaits the callback,
 * repeated calls included.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation
{
    internal class RealTimeDataStreamConsumerDisposableHandle : IAsyncDisposable
    {
        public RealTimeDataStreamConsumerDisposableHandle(StreamConsumerFinishedCallback streamConsumerFinished)
        {
            _streamConsumerCountUpdateCallback = streamConsumerFinished.ThrowIfNull(nameof(streamConsumerFinished));
        }

        public async ValueTask DisposeAsync()
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            await _streamConsumerCountUpdateCallback().ConfigureAwait(false);
        }

        #region Delegates

        public delegate Task StreamConsumerFinishedCallback();

        #endregion

        private readonly StreamConsumerFinishedCallback _streamConsumerCountUpdateCallback;
    }
}
