/*
 * Declares an obsolete async context refresh, either by Int32 context ID or for all contexts. Each
 * form has a Try counterpart that returns a success flag plus an LpiErrorCode instead of nothing.
 */
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextById instead.")]
    public interface IRefreshContextByIdCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RefreshContextByIdAsync(Int32 contextId);
        Task RefreshAllContextsAsync();
        Task<(bool IsSuccessful, LpiErrorCode ErrorCode)> TryRefreshContextByIdAsync(Int32 contextId);
        Task<(bool IsSuccessful, LpiErrorCode ErrorCode)> TryRefreshAllContextsByIdAsync();
    }
}
