/*
 * Describes the V3 command for the 2 Mbps LE transmitter test, which repeats the V2 arguments and
 * appends an sbyte power.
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

    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStart2MbpsLeTransmitterTestV3)]
    [ParameterProvider(RfParameterNames.Start2MbpsLeTransmitterTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStart2MbpsLeTransmitterTestV3Command : IIsSupportedCommand
    {
        /// <summary>
        /// power is signed, so it can carry values from -128 to 127, including negative settings
        /// such as -20. It is the last argument in both this method and CreateCommand.
        /// </summary>
        Task Start2MbpsLeTransmitterTestAsync(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode, sbyte power);
        IPiccoloCommand<INullResponse> CreateCommand(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode, sbyte power);
    }
}
