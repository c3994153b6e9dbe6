/*
 * Describes the V2 command that starts a continuous-wave sweep with power, on and off times and a
 * list of channels.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common.Parameters.LogicalModel;
    using Common.Parameters.LogicalModel.Attributes;
    using Common.Parameters.MemoryModel;
    using DataParams;
    using Piccolo.Attributes;
    using Piccolo.Commands;

    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartCwSweepTestV2)]
    [ParameterProvider(RfParameterNames.StartCwSweepTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartCwSweepTestV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// As in the modulated sweep, channels is a separate byte passed beside channelArray. The
        /// argument order is power, onTime, offTime, channels, channelArray in both this method and
        /// CreateCommand.
        /// </summary>
        Task StartCwSweepTestAsync(sbyte power, uint onTime, uint offTime, byte channels, IReadOnlyList<byte> channelArray);
        IPiccoloCommand<INullResponse> CreateCommand(sbyte power, uint onTime, uint offTime, byte channels, IReadOnlyList<byte> channelArray);
    }
}
