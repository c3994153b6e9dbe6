/*
 * Declares an obsolete async read of compressed parameters for a list of ProtocolContextRequest
 * entries, returned as a single byte array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCompressedParametersV1 instead.")]
    public interface IReadCompressedParametersCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<byte[]> ReadCompressedParametersAsync(IList<ProtocolContextRequest> contexts);
    }
}
