using System;
using System.Collections.Generic;
using System.Threading;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Piccolo Stream.
    /// </summary>
    public interface IPiccoloStream : IDisposable
    {
        /// <summary>
        /// Gets the reference to a stream asynchronously.
        /// </summary>
        /// <param name="cancellationToken">Cancellation Token.</param>
        /// <returns>A byte array of response</returns>
        IAsyncEnumerable<IReadOnlyList<byte>> GetStreamAsync(CancellationToken cancellationToken = default);
    }
}
