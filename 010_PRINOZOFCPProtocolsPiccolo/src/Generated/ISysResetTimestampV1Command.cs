using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysResetTimestampV1 command handler
    /// </summary>
    public interface ISysResetTimestampV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Reset the time stamp
        /// </summary>
        Task ResetTimestampAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
