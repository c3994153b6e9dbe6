/*
 * Turns the try-style group copy calls, which report success and an error code as a tuple, into
 * calls that throw on failure. One copies the listed group ids from a source context to a target
 * context; the other copies every group.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CopyGroupsByIdV1 instead.")]
  public static class CopyGroupsByIdCommandExtensions
  {
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CopyGroupsByIdV1 instead.")]
    public static async Task CopyGroupsByIdAsync(
      this ICopyGroupsByIdCommand command,
      ushort sourceContextId,
      ushort targetContextId,
      IReadOnlyCollection<int> groupIdsToCopy)
    {
      var (wasCommandSuccessful, errorCode) = await command.TryCopyGroupsByIdAsync(sourceContextId, targetContextId, groupIdsToCopy).ConfigureAwait(false);
      // A failed copy throws InvalidOperationException with the returned error code in its
      // message; a successful copy returns nothing.
      if (!wasCommandSuccessful)
        throw new InvalidOperationException("The command resulted in an error: " + errorCode);
    }

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CopyGroupsByIdV1 instead.")]
    public static async Task CopyAllGroupsByIdAsync(
      this ICopyGroupsByIdCommand command,
      ushort sourceContextId,
      ushort targetContextId)
    {
      var (wasCommandSuccessful, errorCode) = await command.TryCopyAllGroupsByIdAsync(sourceContextId, targetContextId).ConfigureAwait(false);
      if (!wasCommandSuccessful)
        throw new InvalidOperationException("The command resulted in an error: " + errorCode);
    }
  }
}
