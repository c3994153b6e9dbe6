using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetRebootBootTypeCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetRebootBootTypeCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Ids Capabilities of Boot Modes
        /// </summary>
        Task<ISet<int>> GetRebootBootTypeCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
