/*
 * Factory contract for a command taking one 32-bit unsigned cookie, the type the get-cookie
 * contract returns; yields INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCookieV1 instead.")]
    public interface ILpiSetCookieCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(UInt32 cookie);
    }
}
