/*
 * Declares writing context data bytes to the context at a byte index, either awaited directly or
 * built as a null-response command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiSetContextV1Command : IIsSupportedCommand
    {
        Task SetContextAsync(byte contextIndex, IReadOnlyList<byte> contextData);

        IPiccoloCommand<INullResponse> CreateCommand(byte contextIndex, IReadOnlyList<byte> contextData);
    }
}
