/*
 * Describes the command that starts an RSSI test on a single channel for a given on time.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartSrChannelRssiBondTest)]
    [ParameterProvider(RfParameterNames.StartSingleChannelRssiTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartSingleChannelRssiTestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// channel is a byte and onTime is a uint, and both are forwarded in this order to
        /// CreateCommand. Neither the awaited call nor the command object returns a value.
        /// </summary>
        Task StartSingleChannelRssiTestAsync(byte channel, uint onTime);
        IPiccoloCommand<INullResponse> CreateCommand(byte channel, uint onTime);
    }
}
