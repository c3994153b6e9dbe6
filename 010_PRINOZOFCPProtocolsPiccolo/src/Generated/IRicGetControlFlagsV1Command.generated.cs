/*
 * Describes the V1 query for RIC control flags, which returns an IRicGetControlFlagsV1Response.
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
    /// This registers under the same GetControlFlags parameter name as
    /// IRicGetControlFlagsV1aCommand. The two differ in their availability event and their response
    /// type.
    /// </summary>
    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicGetControlsV1)]
    [ParameterProvider(RicParameterNames.GetControlFlags, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicGetControlFlagsV1Command : IIsSupportedCommand
    {
        Task<IRicGetControlFlagsV1Response> GetControlFlagsAsync();
        IPiccoloCommand<IRicGetControlFlagsV1Response> CreateCommand();

    }
}
