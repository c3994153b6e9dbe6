using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetReinitTargetMemoryCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetReinitTargetMemoryCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Capabilities of Supported Memories that can be Reinitialized
        /// </summary>
        Task<ISet<int>> GetReinitTargetMemoryCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
