using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetVisibleIndicatorFeatureCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetVisibleIndicatorFeatureCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Capabilities of Supported Visible Indicator Feature IDs
        /// </summary>
        Task<ISet<int>> GetVisibleIndicatorFeatureCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
