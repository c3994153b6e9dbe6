/*
 * Declares a parameterless device no-op call, plus a factory for the matching INullResponse
 * command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevNoOpV1Command : IIsSupportedCommand
    {
        Task NoOpAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
