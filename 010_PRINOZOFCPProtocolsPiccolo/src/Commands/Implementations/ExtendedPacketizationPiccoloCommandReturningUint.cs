/*
 * Decodes a reply that has no length byte and starts with a four-byte unsigned integer. The value
 * is read with GetUInt32, and every byte after the first four is left as the remaining segment.
 * Replies shorter than four bytes are rejected.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  public class ExtendedPacketizationPiccoloCommandReturningUint : PiccoloCommand, IPiccoloCommand<uint>
  {
    public ExtendedPacketizationPiccoloCommandReturningUint(PiccoloServiceType service, IReadOnlyList<byte> commandBytes, bool isProgrammingLockRequired = false)
      : base(service, commandBytes, isProgrammingLockRequired)
    {
    }

    public uint DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      IReadOnlyList<byte> response = responseFromAid;
      if (response.Count < 4)
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));

      remainingBytes = responseFromAid.Skip(4);

      return response.GetUInt32(0, true);
    }
  }
}
