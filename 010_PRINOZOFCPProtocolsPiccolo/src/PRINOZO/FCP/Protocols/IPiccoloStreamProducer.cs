using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// A stream of bytes that expose general purpose bytesteam functionality specifically for
  /// the Piccolo Protocol.
  /// </summary>
  public interface IPiccoloStreamProducer : IPiccoloStream
  {
    /// <summary>
    /// Adds a response packet to the stream.
    /// </summary>
    /// <param name="responsePayload">The payload of the ResponsePacket</param>
    void DispatchStreamingResponse(IReadOnlyList<byte> responsePayload);

    /// <summary>
    /// Declares the start of a request.
    /// </summary>
    /// <param name="setStreamOpen">True for start of a request.  False for resetting the request presence
    /// for when the request could not finish, e.g. Exception was thrown.</param>
    void SetStreamOpen(bool setStreamOpen);
  }
}
