/*
 * A command that reads the NFMI control flags, either awaited directly or built as an
 * IPiccoloCommand through CreateCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetControlFlagsV1Command : IIsSupportedCommand
    {
        Task<INfmiGetControlFlagsV1Response> GetControlFlagsAsync();
        IPiccoloCommand<INfmiGetControlFlagsV1Response> CreateCommand();
    }
}
