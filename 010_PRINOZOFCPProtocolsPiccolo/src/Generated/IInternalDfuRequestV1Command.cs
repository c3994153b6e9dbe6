/*
 * An internal firmware-update request: a DfuRequestsV1 value plus raw argument bytes, answered
 * with a DfuErrors code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalDfuRequestV1Command : IIsSupportedCommand
    {
        Task<DfuErrors> RequestAsync(DfuRequestsV1 request, IReadOnlyList<byte> requestArgs);

        IPiccoloCommand<DfuErrors> CreateCommand(DfuRequestsV1 request, IReadOnlyList<byte> requestArgs);
    }
}
