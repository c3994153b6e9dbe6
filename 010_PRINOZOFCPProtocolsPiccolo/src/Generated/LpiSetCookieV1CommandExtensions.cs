/*
 * Sets a random cookie through the set-cookie command and returns the value that was sent, using
 * the common random number generator when none is given.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public static class LpiSetCookieV1CommandExtensions
    {
        public static async Task<uint> SetRandomCookieAsync(this ILpiSetCookieV1Command setCookieCommand, IRandomNumberGenerator randomNumberGenerator = null)
        {
            if (randomNumberGenerator == null)
            {
                randomNumberGenerator = RandomNumberGenerator.Common;
            }

            var cookieInt = randomNumberGenerator.NextInteger(int.MinValue, int.MaxValue);
            
            // Shifts each non-negative draw up by one, so a draw of 0 becomes 1 and cookieInt is
            // never 0 before conversion.
            if (cookieInt >= 0)
            {
                cookieInt++;
            }
            
            var cookie = cookieInt.ToMobileCompliantUInt();
            await setCookieCommand.SetCookieAsync(cookie)
            .ConfigureAwait(false);
            return cookie;
        }
    }
}
