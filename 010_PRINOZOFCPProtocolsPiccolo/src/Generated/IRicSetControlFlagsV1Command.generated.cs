/*
 * Describes the V1 command that sets RIC control flags from a bool, a flags value and an optional
 * force byte.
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
    public interface IRicSetControlFlagsV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// force defaults to 0. C# takes an optional argument's default from the declaration the
        /// call goes through, so calls through this interface that omit it pass 0, whatever default
        /// an implementation declares.
        /// </summary>
        Task SetControlFlagsAsync(bool setBitsToOne, RicSetControlFlagsV1ControlFlags controlFlags, byte force = 0);
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, RicSetControlFlagsV1ControlFlags controlFlags, byte force = 0);
    }
}
