using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetLedTypesV1 command handler
    /// </summary>
    public interface ISysGetLedTypesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get IDs of LEDs
        /// </summary>
        Task<byte[]> GetLedTypesAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<byte[]> CreateCommand();
    }
}
