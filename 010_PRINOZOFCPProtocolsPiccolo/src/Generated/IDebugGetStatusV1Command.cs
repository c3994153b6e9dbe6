/*
 * Declares reading the debug status as a single byte, either directly or through a built command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetStatusV1Command : IIsSupportedCommand
    {
        Task<byte> GetStatusAsync();

        IPiccoloCommand<byte> CreateCommand();
    }
}
