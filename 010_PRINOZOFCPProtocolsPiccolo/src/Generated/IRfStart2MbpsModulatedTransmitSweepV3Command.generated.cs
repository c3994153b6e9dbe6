/*
 * Describes the V3 command that starts a 2 Mbps modulated transmit sweep across a caller-supplied
 * set of channels. The sweep also takes power, packet type, on and off times and a PHY mode.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStart2MbpsModulatedTransmitSweepV3)]
    [ParameterProvider(RfParameterNames.Start2MbpsModulatedTransmitSweep, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStart2MbpsModulatedTransmitSweepV3Command : IIsSupportedCommand
    {
        /// <summary>
        /// channels is a byte passed beside channelArray rather than taken from its Count, so the
        /// caller supplies both, for example channels 3 with a three-entry list. Being a byte, it
        /// can express at most 255.
        /// </summary>
        Task Start2MbpsModulatedTransmitSweepAsync(sbyte power, RfTestPacketTypes packetType, uint onTime, uint offTime, byte phyMode, byte channels, IReadOnlyList<byte> channelArray);
        IPiccoloCommand<INullResponse> CreateCommand(sbyte power, RfTestPacketTypes packetType, uint onTime, uint offTime, byte phyMode, byte channels, IReadOnlyList<byte> channelArray);
    }
}
