/*
 * Declares an obsolete async command that checks parameters for a list of ProtocolContextRequest
 * entries and returns an int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CheckParametersV1 instead.")]
    public interface ICheckParametersCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<int> CheckParametersAsync(IList<ProtocolContextRequest> contexts);
    }
}
