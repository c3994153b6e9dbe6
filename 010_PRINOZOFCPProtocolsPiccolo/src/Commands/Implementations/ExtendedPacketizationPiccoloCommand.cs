/*
 * Wraps a Piccolo command whose reply is parsed by a decoder delegate supplied by the caller. The
 * decoder returns the decoded value and the bytes it did not consume, so several replies can be
 * read from one buffer.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  public class ExtendedPacketizationPiccoloCommand<T> : PiccoloCommand, IPiccoloCommand<T>
  {
    public delegate T ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes);

    private readonly ResponseDecoder _responseDecodingFunc;

    public ExtendedPacketizationPiccoloCommand(
      PiccoloServiceType service,
      IReadOnlyList<byte> commandBytes,
      bool isProgrammingLockRequired,
      ResponseDecoder responseDecodingFunc)
      : base(service, commandBytes, isProgrammingLockRequired)
    {
      // A null decoder is rejected here, when the command is built, rather than when the first
      // reply arrives.
      _responseDecodingFunc = responseDecodingFunc.ThrowIfNull(nameof(responseDecodingFunc));
    }

    public T DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      var response = _responseDecodingFunc.Invoke(responseFromAid, out remainingBytes);
      // The compiler forces the decoder to assign the out value, so this check catches a decoder
      // that assigned default (a segment with no backing array) instead of the unread tail. Target
      // is null for a static decoder, so the message then names the method instead.
      if (remainingBytes.Equals(default(ArraySegment<byte>)))
      {
        var invokingMethod = _responseDecodingFunc.Target?.ToString() ?? _responseDecodingFunc.Method.ToString();
        throw new InvalidOperationException("Invalid ResponseDecoder method defined by " + invokingMethod + ". The 'remainingBytes' out parameter was not assigned.");
      }

      return response;
    }
  }
}
