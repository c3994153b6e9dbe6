/*
 * Describes the command that starts an Auracast scan with a timeout and reports a DevReturnCodes
 * result.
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
    using Protocols.Generated;

    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartAuracastScan)]
    [ParameterProvider(RfParameterNames.StartAuracastScan, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartAuracastScanV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// timeout is a ushort, limiting it to 0 to 65,535. IRfStopAuracastScanV1Command, the stop
        /// side, returns the same DevReturnCodes type.
        /// </summary>
        Task<DevReturnCodes> StartAuracastScanAsync(ushort timeout);
        IPiccoloCommand<DevReturnCodes> CreateCommand(ushort timeout);
    }
}
