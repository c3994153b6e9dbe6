using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysResetV1 command handler
    /// </summary>
    public interface ISysResetV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Device Reset
        /// </summary>
        Task ResetAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
