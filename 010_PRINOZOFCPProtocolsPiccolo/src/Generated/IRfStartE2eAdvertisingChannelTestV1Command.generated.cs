/*
 * Describes the command that starts an end-to-end advertising channel test for a number of
 * iterations.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartE2eAdvertisingChannelTest)]
    [ParameterProvider(RfParameterNames.StartE2eAdvertisingChannelTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartE2eAdvertisingChannelTestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// iterations is a ushort, so the largest count that can be requested is 65,535. The call
        /// completes without a result, matching CreateCommand's INullResponse type.
        /// </summary>
        Task StartE2eAdvertisingChannelTestAsync(ushort iterations);
        IPiccoloCommand<INullResponse> CreateCommand(ushort iterations);
    }
}
