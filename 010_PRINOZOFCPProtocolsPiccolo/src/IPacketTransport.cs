using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// Interface for Packet Transports
  /// </summary>
  public interface IPacketTransport : IPiccoloEventNotificationServiceNotifier, IPiccoloMultimodalServiceNotifier, IPiccoloIsochronousStreamingServiceNotifier, IPiccoloStream, IDisposable
  {
    /// <summary>
    /// Processes the requests
    /// </summary>
    /// <param name="packets">The requests to be processed</param>
    /// <param name="cancellationToken">CancellationToken to cancel the asynchronous request</param>
    /// <returns>The response</returns>
    Task<byte[]> ProcessPacketsAsync(IEnumerable<Packet> packets, CancellationToken cancellationToken = default);
  }
}
