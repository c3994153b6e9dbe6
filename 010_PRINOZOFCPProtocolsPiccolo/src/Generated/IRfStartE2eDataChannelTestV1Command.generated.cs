/*
 * Describes the command that starts an end-to-end data channel test, given an iteration count and
 * a channel map supplied as bytes.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartE2eDataChannelTest)]
    [ParameterProvider(RfParameterNames.StartE2eDataChannelTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartE2eDataChannelTestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// channelMap is any read-only byte list, and this signature fixes no length for it. It is
        /// passed after iterations to both this method and CreateCommand.
        /// </summary>
        Task StartE2eDataChannelTestAsync(ushort iterations, IReadOnlyList<byte> channelMap);
        IPiccoloCommand<INullResponse> CreateCommand(ushort iterations, IReadOnlyList<byte> channelMap);
    }
}
