using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupGetSupRtsCapabilitiesV1 command handler
    /// </summary>
    public interface ISupGetSupRtsCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor Get Capabilities of Supervisor Services
        /// </summary>
        Task<ISet<int>> GetSupRtsCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
