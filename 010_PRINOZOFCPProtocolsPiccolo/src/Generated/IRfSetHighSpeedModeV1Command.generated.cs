/*
 * Describes a parameterless command that sets RF high speed mode, offered both as an awaitable
 * call and as a command object.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfSetHighSpeedMode)]
    [ParameterProvider(RfParameterNames.SetHighSpeedMode, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfSetHighSpeedModeV1Command : IIsSupportedCommand
    {
        Task SetHighSpeedModeAsync();
        /// <summary>
        /// This takes no arguments, so every command built here carries the same request, and its
        /// response type is INullResponse.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
