/*
 * Decodes a reply made of a count byte followed by that many bitmask bytes. The result is the set
 * of bit positions that are set, numbered from the least significant bit of the first mask byte.
 * The bytes after the mask are returned as the remaining segment.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  public class ExtendedPacketizationPiccoloCommandReturningSetOfInts : PiccoloCommand, IPiccoloCommand<ISet<int>>
  {
    public ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType service, IReadOnlyList<byte> commandBytes, bool isProgrammingLockRequired = false)
      : base(service, commandBytes, isProgrammingLockRequired)
    {
    }

    public ISet<int> DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      return DecodeSetOfInts(responseFromAid, out remainingBytes);
    }

    public static ISet<int> DecodeSetOfInts(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      IReadOnlyList<byte> response = responseFromAid;
      var totalResponseLength = response[0] + 1 /* 1 is response header */;
      if (response.Count < totalResponseLength)
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));

      remainingBytes = responseFromAid.Skip(totalResponseLength);

      var returnedBitmask = new HashSet<int>();
      // Example: reply 02 05 80 sets bits 0 and 2 of the first mask byte and bit 7 of the second,
      // giving {0, 2, 15}. A count of 0 gives an empty set and consumes one byte.
      for (var byteIndex = 1 /* Since first index is the response header */; byteIndex < totalResponseLength; ++byteIndex)
      {
        for (var bitIndex = 0; bitIndex < 8; ++bitIndex)
        {
          var bitSetForThisIndex = (response[byteIndex] >> bitIndex) & 0x1;
          if (bitSetForThisIndex == 1)
          {
            var enumIntFormValue = (byteIndex - 1) * 8 + bitIndex;
            returnedBitmask.Add(enumIntFormValue);
          }
        }
      }

      return returnedBitmask;
    }
  }
}
