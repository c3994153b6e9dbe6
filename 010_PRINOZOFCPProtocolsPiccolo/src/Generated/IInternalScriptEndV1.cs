/*
 * Declares an argument-free command that returns no data and does not extend IIsSupportedCommand.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptEndV1Command
    {
        System.Threading.Tasks.Task EndAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
