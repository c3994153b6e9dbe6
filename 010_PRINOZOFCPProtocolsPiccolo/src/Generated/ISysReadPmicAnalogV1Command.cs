using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysReadPmicAnalogV1 command handler
    /// </summary>
    public interface ISysReadPmicAnalogV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Read PMIC Analog
        /// </summary>
        Task<ISysReadPmicAnalogV1Response> ReadPmicAnalogAsync(AmuxChannels channel, ushort samplesToAverage);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysReadPmicAnalogV1Response> CreateCommand(AmuxChannels channel, ushort samplesToAverage);
    }

    /// <summary>
    /// interface for the SysReadPmicAnalogV1Response
    /// </summary>
    public interface ISysReadPmicAnalogV1Response
    {
        /// <summary>
        /// AMUX Read Return Codes.
        /// </summary>
        SysErrorCodes ReturnCode { get; }

        /// <summary>
        /// The raw AMUX value in mV of the main Channel returned from the PMIC for battery or load current. For V_BOOST_SYS_BATT the value will be the lower of the two voltages.
        /// </summary>
        ushort PrimaryValue { get; }

        /// <summary>
        /// The raw AMUX value in mV of the ancillary Channel returned from the PMIC for V SYS BATT.
        /// </summary>
        ushort AncillaryValue { get; }

        /// <summary>
        /// channel_current_value
        /// </summary>
        double ChannelCurrentValue { get; }

        /// <summary>
        /// channel_voltage_value
        /// </summary>
        ushort ChannelVoltageValue { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }

}
