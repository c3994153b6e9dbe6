/*
 * Reads the audio system status flags, either directly or as an IPiccoloCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudGetStatusV1Command : IIsSupportedCommand
    {
        Task<IAudGetStatusV1Response> GetStatusAsync();
        IPiccoloCommand<IAudGetStatusV1Response> CreateCommand();
    }
}
