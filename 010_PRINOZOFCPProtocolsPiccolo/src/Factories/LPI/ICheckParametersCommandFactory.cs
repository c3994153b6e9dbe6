/*
 * Factory contract for a command built from a list of ProtocolContextRequest values, yielding a
 * 32-bit signed int.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CheckParametersV1 instead.")]
    public interface ICheckParametersCommandFactory: IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<Int32> CreateCommand(IList<ProtocolContextRequest> contexts);
    }
}
