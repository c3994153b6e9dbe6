/*
 * Generates a random cookie, sends it through the set-cookie command and returns the value sent.
 * The shared generator is used when none is given.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCookieV1 instead.")]
  public static class LpiSetCookieCommandExtensions
  {
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCookieV1 instead.")]
    public static async Task<uint> SetRandomCookieAsync(this ILpiSetCookieCommand setCookieCommand, IRandomNumberGenerator randomNumberGenerator = null)
    {
      if (randomNumberGenerator == null)
        randomNumberGenerator = RandomNumberGenerator.Common;

      var randomGeneratedCookie = randomNumberGenerator.NextInteger(int.MinValue, int.MaxValue);
      // Shifting non-negative draws up by one keeps the cookie from ever being zero: a draw of 0
      // becomes 1, and negative draws are kept as they are.
      if (randomGeneratedCookie >= 0)
        ++randomGeneratedCookie;

      var cookie = randomGeneratedCookie.ToMobileCompliantUInt();

      await setCookieCommand.SetCookieAsync(cookie).ConfigureAwait(false);
      return cookie;
    }
  }
}
