/*
 * Declares an obsolete async command that returns discovery information as an LpiDefinition, with
 * no arguments.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetDiscoveryInfoV1 instead.")]
    public interface IReadLpiDiscoveryInfoCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<LpiDefinition> ReadLpiDiscoveryInfoAsync();
    }
}
