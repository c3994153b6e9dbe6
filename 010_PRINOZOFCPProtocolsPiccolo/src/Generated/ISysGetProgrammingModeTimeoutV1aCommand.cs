using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetProgrammingModeTimeoutV1a command handler
    /// </summary>
    public interface ISysGetProgrammingModeTimeoutV1aCommand : IIsSupportedCommand
    {
        /// <summary>
        /// Activity Timeout Programming Mode Query
        /// </summary>
        Task<ISysGetProgrammingModeTimeoutV1aResponse> GetProgrammingModeTimeoutAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysGetProgrammingModeTimeoutV1aResponse> CreateCommand();
    }

    /// <summary>
    /// interface for the SysGetProgrammingModeTimeoutV1aResponse
    /// </summary>
    public interface ISysGetProgrammingModeTimeoutV1aResponse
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
        /// Inactivity Warning
        /// </summary>
        byte InactivityWarning { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
