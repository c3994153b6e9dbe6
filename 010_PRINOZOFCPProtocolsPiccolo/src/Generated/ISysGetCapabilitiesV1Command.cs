using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetCapabilitiesV1 command handler
    /// </summary>
    public interface ISysGetCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Get Capabilities
        /// </summary>
        Task<ISet<int>> GetCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
