/*
 * Declares an obsolete async command that reads an unsigned 32-bit cookie value.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCookieV1 instead.")]
    public interface ILpiGetCookieCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<UInt32> GetCookieAsync();
    }
}
