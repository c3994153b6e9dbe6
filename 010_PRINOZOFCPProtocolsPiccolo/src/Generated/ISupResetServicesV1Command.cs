using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupResetServicesV1 command handler
    /// </summary>
    public interface ISupResetServicesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor Reset Services
        /// </summary>
        Task ResetServicesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
