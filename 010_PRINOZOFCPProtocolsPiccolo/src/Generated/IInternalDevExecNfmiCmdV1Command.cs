/*
 * The internal Nfmi exec command takes no arguments and returns no data, either awaited or built
 * as a command.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalDevExecNfmiCmdV1Command : IIsSupportedCommand
    {
        Task ExecNfmiCmdAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
