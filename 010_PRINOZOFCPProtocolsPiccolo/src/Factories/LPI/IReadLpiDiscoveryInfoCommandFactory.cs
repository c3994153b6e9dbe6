/*
 * Factory contract for a parameterless command whose result is an LpiDefinition; it lists
 * IHasCapabilityBit before IHasCommandCode.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetDiscoveryInfoV1 instead.")]
    public interface IReadLpiDiscoveryInfoCommandFactory : IHasCapabilityBit, IHasCommandCode
    {
        IPiccoloCommand<LpiDefinition> CreateCommand();
    }
}
