using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysSetTestModeV1a command handler
    /// </summary>
    public interface ISysSetTestModeV1aCommand : IIsSupportedCommand
    {
        /// <summary>
        /// Set Test Mode
        /// </summary>
        Task SetTestModeAsync(SysSetTestModeV1aFlags flags, byte payloadLength);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(SysSetTestModeV1aFlags flags, byte payloadLength);
    }
}
