using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetControlFlagsV1a command handler
    /// </summary>
    public interface ISysGetControlFlagsV1aCommand : IIsSupportedCommand
    {
        /// <summary>
        /// System Get Control Flags
        /// </summary>
        Task<ISysGetControlFlagsV1aResponse> GetControlFlagsAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysGetControlFlagsV1aResponse> CreateCommand();
    }

    /// <summary>
    /// interface for the SysGetControlFlagsV1aResponse
    /// </summary>
    public interface ISysGetControlFlagsV1aResponse
    {
        /// <summary>
        /// Inhibit NVM Update
        /// </summary>
        bool InhibitNvmUpdate { get; }

        /// <summary>
        /// Inhibit NVM Health Check
        /// </summary>
        bool InhibitNvmHealthCheck { get; }

        /// <summary>
        /// Force Low Battery Streaming Channel Threshold Enable
        /// </summary>
        bool ForceLowBatteryStreamingThreshold { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
