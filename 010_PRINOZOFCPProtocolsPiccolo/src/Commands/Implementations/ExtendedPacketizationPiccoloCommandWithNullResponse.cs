/*
 * Describes a command whose reply carries no data. Decoding consumes nothing, hands the whole
 * input back as the remaining segment and returns null, so callers must not dereference the
 * result.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  public class ExtendedPacketizationPiccoloCommandWithNullResponse : PiccoloCommand, IPiccoloCommand<INullResponse>
  {
    /// <remarks>A request that requires the device's acceptance (writes) takes the programming lock too.</remarks>
    public ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType service, IReadOnlyList<byte> commandBytes, bool isProgrammingLockRequired = false, bool isRequestRequiringAcceptance = false)
      : base(service, commandBytes, isProgrammingLockRequired || isRequestRequiringAcceptance)
    {
    }

    public INullResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      remainingBytes = responseFromAid;
      return null;
    }
  }
}
