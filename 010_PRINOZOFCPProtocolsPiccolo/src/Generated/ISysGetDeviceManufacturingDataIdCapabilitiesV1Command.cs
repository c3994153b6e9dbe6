using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetDeviceManufacturingDataIdCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetDeviceManufacturingDataIdCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get IDs Capabilities of Supported Device Manufacturing Data
        /// </summary>
        Task<ISet<int>> GetDeviceManufacturingDataIdCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
