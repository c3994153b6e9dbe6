/*
 * Factory contract with two builders sharing ushort source and target context ids: one copies the
 * listed group ids, the other takes no id list. Both commands yield a tuple of a Success flag and
 * an LpiErrorCode.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CopyGroupsByIdV1 instead.")]
    public interface ICopyGroupsByIdCommandFactory : IHasCapabilityBit, IHasCommandCode
    {
        IPiccoloCommand<(bool Success, LpiErrorCode ErrorCode)> CreateCopyGroupsByIdCommand(ushort sourceContextId, ushort targetContextId, IReadOnlyCollection<int> groupIdsToCopy);
        IPiccoloCommand<(bool Success, LpiErrorCode ErrorCode)> CreateCopyAllGroupsByIdCommand(ushort sourceContextId, ushort targetContextId);
    }
}
