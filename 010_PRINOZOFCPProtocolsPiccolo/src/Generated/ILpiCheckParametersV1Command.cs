/*
 * Declares a parameter check over a list of context requests, either awaited directly for a ushort
 * or built as a command object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiCheckParametersV1Command : IIsSupportedCommand
    {
        Task<ushort> CheckParametersAsync(IList<ProtocolContextRequest> contexts);

        IPiccoloCommand<ushort> CreateCommand(IList<ProtocolContextRequest> contexts);
    }
}
