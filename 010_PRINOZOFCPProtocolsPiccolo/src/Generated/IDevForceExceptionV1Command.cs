/*
 * Declares a parameterless force-exception call, plus a factory for the matching INullResponse
 * command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevForceExceptionV1Command : IIsSupportedCommand
    {
        Task ForceExceptionAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
