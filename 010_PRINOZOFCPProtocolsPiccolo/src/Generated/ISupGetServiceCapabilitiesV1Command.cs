using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupGetServiceCapabilitiesV1 command handler
    /// </summary>
    public interface ISupGetServiceCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor Get Capabilities of Service
        /// </summary>
        Task<ISet<int>> GetServiceCapabilitiesAsync(QueryableServiceIds serviceId);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand(QueryableServiceIds serviceId);
    }
}
