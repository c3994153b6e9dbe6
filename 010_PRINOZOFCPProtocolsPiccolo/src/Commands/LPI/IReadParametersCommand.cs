/*
 * Declares an obsolete async read of parameters for a list of ProtocolContextRequest entries,
 * returned as a single byte array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParametersV1 instead.")]
    public interface IReadParametersCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<byte[]> ReadParametersAsync(IList<ProtocolContextRequest> contexts);
    }
}
