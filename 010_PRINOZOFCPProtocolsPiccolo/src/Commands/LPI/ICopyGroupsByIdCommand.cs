/*
 * Declares an obsolete async group copy between two contexts identified by ushort IDs. One method
 * copies the given int group IDs and the other copies all groups. Both return a success flag plus
 * an LpiErrorCode.
 */
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CopyGroupsByIdV1 instead.")]
    public interface ICopyGroupsByIdCommand : IHasCapabilityBit, IHasCommandCode
    {
        Task<(bool IsSuccessful, LpiErrorCode ErrorCode)> TryCopyGroupsByIdAsync(ushort sourceContextId, ushort targetContextId, IReadOnlyCollection<int> groupIdsToCopy);
        Task<(bool IsSuccessful, LpiErrorCode ErrorCode)> TryCopyAllGroupsByIdAsync(ushort sourceContextId, ushort targetContextId);
    }
}
