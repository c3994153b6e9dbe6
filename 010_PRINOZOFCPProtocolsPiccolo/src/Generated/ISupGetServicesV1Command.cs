using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupGetServicesV1 command handler
    /// </summary>
    public interface ISupGetServicesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor Get Services
        /// </summary>
        Task<ServiceIds[]> GetServicesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ServiceIds[]> CreateCommand();
    }
}
