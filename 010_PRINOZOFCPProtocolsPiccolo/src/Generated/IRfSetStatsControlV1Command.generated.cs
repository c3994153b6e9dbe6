/*
 * Describes the command that turns RF statistics logging on or off through one bool.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfSetStatsControl)]
    [ParameterProvider(RfParameterNames.SetStatsControl, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfSetStatsControlV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Unlike most RF setters here, the awaited result is a DevReturnCodes value. CreateCommand
        /// is typed with the same response, so both paths report the device's return code.
        /// </summary>
        Task<DevReturnCodes> SetStatsControlAsync(bool logEnable);
        IPiccoloCommand<DevReturnCodes> CreateCommand(bool logEnable);
    }
}
