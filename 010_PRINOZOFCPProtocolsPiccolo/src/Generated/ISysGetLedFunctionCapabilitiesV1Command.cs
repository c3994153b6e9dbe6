using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetLedFunctionCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetLedFunctionCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Capabilities of Led Functions
        /// </summary>
        Task<ISet<int>> GetLedFunctionCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
