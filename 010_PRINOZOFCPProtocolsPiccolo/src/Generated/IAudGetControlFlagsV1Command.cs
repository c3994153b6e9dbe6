/*
 * Reads the audio control flags and returns them through IAudGetControlFlagsV1Response.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudGetControlFlagsV1Command : IIsSupportedCommand
    {
        Task<IAudGetControlFlagsV1Response> GetControlFlagsAsync();
        IPiccoloCommand<IAudGetControlFlagsV1Response> CreateCommand();
    }
}
