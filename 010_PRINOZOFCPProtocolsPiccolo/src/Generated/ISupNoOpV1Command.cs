using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupNoOpV1 command handler
    /// </summary>
    public interface ISupNoOpV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor No-Operation
        /// </summary>
        Task NoOpAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
