/*
 * Refreshes a single context by wrapping its index in a one-element array for the command's
 * multi-context refresh call.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextsV1 instead.")]
  public static class LpiRefreshContextsCommandExtensions
  {
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextsV1 instead.")]
    public static Task RefreshContextAsync(this ILpiRefreshContextsCommand refreshContextsCommand, byte contextIndex)
    {
      return refreshContextsCommand.RefreshContextsAsync(new[] { contextIndex });
    }
  }
}
