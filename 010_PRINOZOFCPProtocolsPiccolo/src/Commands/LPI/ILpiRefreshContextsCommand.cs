/*
 * Declares an obsolete async refresh command: one method refreshes every context, and the other
 * refreshes only those listed by byte index.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextsV1 instead.")]
    public interface ILpiRefreshContextsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RefreshAllContextsAsync();
        Task RefreshContextsAsync(IEnumerable<byte> contextIndexes);
    }
}
