using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetLedTypeCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetLedTypeCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get IDs Capabilities of LEDs
        /// </summary>
        Task<ISet<int>> GetLedTypeCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
