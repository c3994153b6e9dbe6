/*
 * Declares refreshes of one context by id or of all contexts, each as a plain task and as a try
 * form returning a success flag plus an LpiErrorCodes value.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiRefreshContextByIdCommand : IIsSupportedCommand
    {
        Task RefreshContextByIdAsync(ushort contextId);

        Task RefreshAllContextsAsync();

        Task<(bool Success, LpiErrorCodes ErrorCode)> TryRefreshContextByIdAsync(ushort contextId);

        Task<(bool Success, LpiErrorCodes ErrorCode)> TryRefreshAllContextsByIdAsync();
    }
}
