/*
 * A no-op NFMI command with no arguments and no result; CreateCommand is typed to INullResponse.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiNoOpV1Command : IIsSupportedCommand
    {
        Task NoOpAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
