/*
 * Describes the command that starts a continuous-wave transmit test on one channel, with an on
 * time, a transmit delay and a power level.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartCwTransmitTest)]
    [ParameterProvider(RfParameterNames.StartCwTransmitTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartCwTransmitTestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Here power comes last and is an sbyte (-128 to 127), whereas in
        /// IRfStartCwSweepTestV2Command it comes first. Callers moving between the two must reorder
        /// their arguments.
        /// </summary>
        Task StartCwTransmitTestAsync(byte channel, uint onTime, uint transmitDelay, sbyte power);
        IPiccoloCommand<INullResponse> CreateCommand(byte channel, uint onTime, uint transmitDelay, sbyte power);
    }
}
