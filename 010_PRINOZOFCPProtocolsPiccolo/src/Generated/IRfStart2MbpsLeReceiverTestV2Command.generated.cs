/*
 * Describes the V2 command that starts a 2 Mbps LE receiver test, given a channel, a receive time
 * and two mode bytes.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStart2MbpsLeReceiverTestV2)]
    [ParameterProvider(RfParameterNames.Start2MbpsLeReceiverTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStart2MbpsLeReceiverTestV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// channel, phyMode and modulationMode are plain bytes (0 to 255) and receiveTime is a
        /// uint, so this signature enforces no narrower range. CreateCommand takes the same four
        /// arguments in the same order.
        /// </summary>
        Task Start2MbpsLeReceiverTestAsync(byte channel, uint receiveTime, byte phyMode, byte modulationMode);
        IPiccoloCommand<INullResponse> CreateCommand(byte channel, uint receiveTime, byte phyMode, byte modulationMode);
    }
}
