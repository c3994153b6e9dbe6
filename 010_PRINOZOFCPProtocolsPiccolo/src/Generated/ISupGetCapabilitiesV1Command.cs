using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupGetCapabilitiesV1 command handler
    /// </summary>
    public interface ISupGetCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor Get Capabilities of Supervisor Group of Commands
        /// </summary>
        Task<ISet<int>> GetCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
