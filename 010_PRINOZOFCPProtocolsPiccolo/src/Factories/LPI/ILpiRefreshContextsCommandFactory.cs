/*
 * Factory contract for a command taking context indexes as a byte sequence, so each index lies in
 * 0 to 255; yields INullResponse.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextsV1 instead.")]
    public interface ILpiRefreshContextsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(IEnumerable<byte> contextIndexes);
    }
}
