/*
 * Describes the command that stops an Auracast scan and returns a DevReturnCodes value.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStopAuracastScan)]
    [ParameterProvider(RfParameterNames.StopAuracastScan, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStopAuracastScanV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// This takes no arguments. Both the awaited call and CreateCommand are typed with
        /// DevReturnCodes, the same type IRfStartAuracastScanV1Command reports.
        /// </summary>
        Task<DevReturnCodes> StopAuracastScanAsync();
        IPiccoloCommand<DevReturnCodes> CreateCommand();
    }
}
