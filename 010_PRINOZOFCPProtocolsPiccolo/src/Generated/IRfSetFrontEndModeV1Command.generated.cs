/*
 * Describes the command that sets the RF front-end mode from a single RfFrontEndModes value.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfSetFrontEndMode)]
    [ParameterProvider(RfParameterNames.SetFrontEndMode, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfSetFrontEndModeV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Awaiting yields no value, which matches CreateCommand's INullResponse type, so
        /// completion of the task is the only signal the caller gets back.
        /// </summary>
        Task SetFrontEndModeAsync(RfFrontEndModes mode);
        IPiccoloCommand<INullResponse> CreateCommand(RfFrontEndModes mode);
    }
}
