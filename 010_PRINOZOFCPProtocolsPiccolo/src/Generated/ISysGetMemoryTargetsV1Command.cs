using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetMemoryTargetsV1 command handler
    /// </summary>
    public interface ISysGetMemoryTargetsV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get memory targets
        /// </summary>
        Task<byte[]> GetMemoryTargetsAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<byte[]> CreateCommand();
    }
}
