/*
 * Factory contract for a parameterless command yielding a 32-bit unsigned value, the same type the
 * set-cookie contract accepts.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCookieV1 instead.")]
    public interface ILpiGetCookieCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<UInt32> CreateCommand();
    }
}
