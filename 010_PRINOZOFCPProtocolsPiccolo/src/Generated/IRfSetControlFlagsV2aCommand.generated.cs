/*
 * Declares the command contract for setting RF control flags in their V2a form. A caller either
 * awaits SetControlFlagsAsync directly or builds a command object with CreateCommand from the same
 * bool and flags value, in the same order.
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
    /// Unlike the neighbouring RF commands, the parameter provider registers this one as
    /// ParameterLogicalTypes.ScriptParameter rather than ScriptCommand.
    /// </summary>
    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfSetControlFlagsV2)]
    [ParameterProvider(RfParameterNames.ControlFlagsV2a, ParameterLogicalTypes.ScriptParameter, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfSetControlFlagsV2aCommand : IIsSupportedCommand
    {
        Task SetControlFlagsAsync(bool setBitsToOne, RfSetControlFlagsV2aControlFlags controlFlags);
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, RfSetControlFlagsV2aControlFlags controlFlags);
    }
}
