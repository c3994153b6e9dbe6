using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetWiCrosTxBatteryStatusV1 command handler
    /// </summary>
    public interface ISysGetWiCrosTxBatteryStatusV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get WiCros TX Battery Status
        /// </summary>
        Task<ISysGetWiCrosTxBatteryStatusV1Response> GetWiCrosTxBatteryStatusAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysGetWiCrosTxBatteryStatusV1Response> CreateCommand();
    }

    /// <summary>
    /// interface for the SysGetWiCrosTxBatteryStatusV1Response
    /// </summary>
    public interface ISysGetWiCrosTxBatteryStatusV1Response
    {
        /// <summary>
        /// Level (0% - 100%)
        /// </summary>
        byte Level { get; }

        /// <summary>
        /// Valid flags returned battery data
        /// </summary>
        bool Valid { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
