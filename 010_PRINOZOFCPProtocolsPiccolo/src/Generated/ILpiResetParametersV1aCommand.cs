/*
 * Declares a parameter reset taking an optional flags byte that defaults to 0, either awaited or
 * built as a command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiResetParametersV1aCommand : IIsSupportedCommand
    {
        Task ResetParametersAsync(byte flags = 0);

        IPiccoloCommand<INullResponse> CreateCommand(byte flags = 0);
    }
}
