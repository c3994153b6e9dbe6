/*
 * Declares a parameterless call to stop a tone, plus a factory for the matching INullResponse
 * command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStopToneV1Command : IIsSupportedCommand
    {
        Task StopToneAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
