/*
 * Declares requesting programming mode with a request kind and the forceReinit and forceExit
 * flags, and yields RequestProgrammingModeReturnCodesV2.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevRequestProgrammingModeV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Only this async call accepts a CancellationToken, and it defaults to none; CreateCommand
        /// takes the other three arguments without one.
        /// </summary>
        Task<RequestProgrammingModeReturnCodesV2> RequestProgrammingModeAsync(RequestProgrammingModeRequestsV1 request, bool forceReinit, bool forceExit, CancellationToken cancellationToken = default);

        IPiccoloCommand<RequestProgrammingModeReturnCodesV2> CreateCommand(RequestProgrammingModeRequestsV1 request, bool forceReinit, bool forceExit);
    }
}
