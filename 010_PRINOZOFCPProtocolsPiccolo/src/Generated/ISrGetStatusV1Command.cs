using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SrGetStatusV1 command handler
    /// </summary>
    public interface ISrGetStatusV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Safe Reminders Get Status
        /// </summary>
        Task<bool> GetStatusAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<bool> CreateCommand();
    }
}
