using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetBatteryStatusV1 command handler
    /// </summary>
    public interface ISysGetBatteryStatusV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Get Battery Status
        /// </summary>
        Task<ISysGetBatteryStatusV1Response> GetBatteryStatusAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysGetBatteryStatusV1Response> CreateCommand();
    }

    /// <summary>
    /// interface for the SysGetBatteryStatusV1Response
    /// </summary>
    public interface ISysGetBatteryStatusV1Response
    {
        /// <summary>
        /// Voltage
        /// </summary>
        ushort Voltage { get; }

        /// <summary>
        /// Level
        /// </summary>
        byte Level { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }

}
