using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupGetRtsCapabilitiesV1 command handler
    /// </summary>
    public interface ISupGetRtsCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor Get Capabilities of Runtime Services
        /// </summary>
        Task<ISet<int>> GetRtsCapabilitiesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
