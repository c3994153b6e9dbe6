/*
 * Declares an obsolete async command that writes an unsigned 32-bit cookie, the counterpart of the
 * get-cookie command.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCookieV1 instead.")]
    public interface ILpiSetCookieCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetCookieAsync(UInt32 cookie);
    }
}
