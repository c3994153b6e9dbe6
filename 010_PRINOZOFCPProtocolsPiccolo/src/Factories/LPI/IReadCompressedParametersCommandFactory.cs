/*
 * Factory contract for a command built from a list of ProtocolContextRequest values, returned as
 * the non-generic IPiccoloCommand with no typed result.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCompressedParametersV1 instead.")]
    public interface IReadCompressedParametersCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand CreateCommand(IList<ProtocolContextRequest> contexts);
    }
}
