using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetControlFlagsV1 command handler
    /// </summary>
    public interface ISysGetControlFlagsV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// SysGetControlFlagsV1
        /// </summary>
        Task<ISysGetControlFlagsV1Response> GetControlFlagsAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysGetControlFlagsV1Response> CreateCommand();
    }

    /// <summary>
    /// interface for the SysGetControlFlagsV1Response
    /// </summary>
    public partial interface ISysGetControlFlagsV1Response
    {
        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
