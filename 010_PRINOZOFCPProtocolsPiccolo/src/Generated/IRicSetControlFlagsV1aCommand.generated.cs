/*
 * Describes the V1a command that sets RIC control flags with only a bool and a
 * RicSetControlFlagsV1aControlFlags value.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicSetControlFlagsV1)]
    [ParameterProvider(RicParameterNames.SetControlFlags, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicSetControlFlagsV1aCommand : IIsSupportedCommand
    {
        /// <summary>
        /// Unlike IRicSetControlFlagsV1Command, this has no force argument, and the flags are typed
        /// RicSetControlFlagsV1aControlFlags rather than the V1 flags type.
        /// </summary>
        Task SetControlFlagsAsync(bool setBitsToOne, RicSetControlFlagsV1aControlFlags controlFlags);
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, RicSetControlFlagsV1aControlFlags controlFlags);
    }
}
