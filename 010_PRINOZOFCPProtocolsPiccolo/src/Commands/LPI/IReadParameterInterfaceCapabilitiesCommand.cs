/*
 * Declares an obsolete async command that returns the supported parameter interface command codes
 * as a set of ints.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCapabilitiesV1 instead.")]
    public interface IReadParameterInterfaceCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadSupportedCommandCodesAsync();
    }
}
