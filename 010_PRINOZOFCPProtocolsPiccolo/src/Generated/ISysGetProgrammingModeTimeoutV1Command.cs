using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetProgrammingModeTimeoutV1 command handler
    /// </summary>
    public interface ISysGetProgrammingModeTimeoutV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Activity Timeout Programming Mode Query
        /// </summary>
        Task<ISysGetProgrammingModeTimeoutV1Response> GetProgrammingModeTimeoutAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysGetProgrammingModeTimeoutV1Response> CreateCommand();
    }

    /// <summary>
    /// interface for the SysGetProgrammingModeTimeoutV1Response
    /// </summary>
    public interface ISysGetProgrammingModeTimeoutV1Response
    {
        /// <summary>
        /// Reconnect
        /// </summary>
        byte Reconnect { get; }

        /// <summary>
        /// Inactivity
        /// </summary>
        byte Inactivity { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
