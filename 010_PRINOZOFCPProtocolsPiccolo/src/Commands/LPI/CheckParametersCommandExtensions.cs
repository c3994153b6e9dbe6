/*
 * Lets a check-parameters command take element keys directly. The keys are turned into protocol
 * context requests with the shared request factory and passed to the command's own overload, whose
 * integer result is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CheckParametersV1 instead.")]
  public static class CheckParametersCommandExtensions
  {
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CheckParametersV1 instead.")]
    public static Task<int> CheckParametersAsync(
      this ICheckParametersCommand checkParametersCommand,
      IEnumerable<ElementKey> elementKeys)
    {
      var requests = ProtocolContextRequestFactory.Common.CreateProtocolContextRequests(elementKeys);
      return checkParametersCommand.CheckParametersAsync(requests);
    }
  }
}
