using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetLedPatternCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetLedPatternCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Ids Capabilities of Led Patterns
        /// </summary>
        Task<ISet<int>> GetLedPatternCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
