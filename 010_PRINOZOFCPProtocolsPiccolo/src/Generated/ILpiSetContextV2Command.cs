/*
 * Declares writing context data bytes to the context at a ushort index, wider than V1's byte
 * index, either awaited or built as a command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiSetContextV2Command : IIsSupportedCommand
    {
        Task SetContextAsync(ushort contextIndex, IReadOnlyList<byte> contextData);

        IPiccoloCommand<INullResponse> CreateCommand(ushort contextIndex, IReadOnlyList<byte> contextData);
    }
}
