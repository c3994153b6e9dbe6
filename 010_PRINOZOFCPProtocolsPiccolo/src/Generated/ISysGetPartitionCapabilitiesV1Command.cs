using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetPartitionCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetPartitionCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Capabilities of Device Partitions
        /// </summary>
        Task<ISet<int>> GetPartitionCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
