using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetDeviceManufacturingDataIdV2CapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetDeviceManufacturingDataIdV2CapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Supported Device Manufacturing Data IDs
        /// </summary>
        Task<ISet<int>> GetDeviceManufacturingDataIdAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
