using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetPpsMemoryTargetIdCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetPpsMemoryTargetIdCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Capabilities of Supported Permanent Parameters Memory Target Ids
        /// </summary>
        Task<ISet<int>> GetPpsMemoryTargetIdCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
