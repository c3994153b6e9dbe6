using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysNoOpV1 command handler
    /// </summary>
    public interface ISysNoOpV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System No-Operation
        /// </summary>
        Task NoOpAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
