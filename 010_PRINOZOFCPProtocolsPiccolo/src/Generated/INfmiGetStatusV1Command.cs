/*
 * A command that reads NFMI status, either awaited directly or built through CreateCommand as an
 * IPiccoloCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetStatusV1Command : IIsSupportedCommand
    {
        Task<INfmiGetStatusV1Response> GetStatusAsync();
        IPiccoloCommand<INfmiGetStatusV1Response> CreateCommand();
    }
}
