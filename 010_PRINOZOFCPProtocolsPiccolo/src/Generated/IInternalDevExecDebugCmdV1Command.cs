/*
 * The internal Debug exec command takes no arguments and returns no data, either awaited or built
 * as a command.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalDevExecDebugCmdV1Command : IIsSupportedCommand
    {
        Task ExecDebugCmdAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
