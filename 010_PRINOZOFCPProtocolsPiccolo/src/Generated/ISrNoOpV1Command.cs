using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SrNoOpV1 command handler
    /// </summary>
    public interface ISrNoOpV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Safe Reminders No Op
        /// </summary>
        Task NoOpAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
