/*
 * Matches the V1 programming-mode command member for member, including the V2 return codes and a
 * CancellationToken that only the async call accepts.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevRequestProgrammingModeV1aCommand : IIsSupportedCommand
    {
        Task<RequestProgrammingModeReturnCodesV2> RequestProgrammingModeAsync(RequestProgrammingModeRequestsV1 request, bool forceReinit, bool forceExit, CancellationToken cancellationToken = default);

        IPiccoloCommand<RequestProgrammingModeReturnCodesV2> CreateCommand(RequestProgrammingModeRequestsV1 request, bool forceReinit, bool forceExit);
    }
}
