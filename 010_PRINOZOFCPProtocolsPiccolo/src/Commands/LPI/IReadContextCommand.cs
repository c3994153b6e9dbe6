/*
 * Declares an obsolete async command that reads one context, chosen by int index, and returns it
 * as a byte array.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetContextV1 instead.")]
    public interface IReadContextCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<byte[]> ReadContextAsync(int contextIndex);
    }
}
