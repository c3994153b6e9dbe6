/*
 * Describes the V2 command that starts a 2 Mbps LE transmitter test. It is configured by channel,
 * packet length and type, transmit time and delay, and a PHY mode byte.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Threading.Tasks;
    using Common.Parameters.LogicalModel;
    using Common.Parameters.LogicalModel.Attributes;
    using Common.Parameters.MemoryModel;
    using DataParams;
    using Piccolo.Attributes;
    using Piccolo.Commands;

    /// <summary>
    /// IRfStart2MbpsLeTransmitterTestV3Command registers under the same parameter name,
    /// Start2MbpsLeTransmitterTest, and differs only by a trailing power argument.
    /// </summary>
    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStart2MbpsLeTransmitterTestV2)]
    [ParameterProvider(RfParameterNames.Start2MbpsLeTransmitterTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStart2MbpsLeTransmitterTestV2Command : IIsSupportedCommand
    {
        Task Start2MbpsLeTransmitterTestAsync(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode);
        IPiccoloCommand<INullResponse> CreateCommand(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode);
    }
}
