/*
 * Describes the RIC no-operation command, which takes no arguments and returns nothing but
 * completion.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicNop)]
    [ParameterProvider(RicParameterNames.Nop, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicNoOpV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The request has no content, so every CreateCommand call builds the same request, typed
        /// with INullResponse.
        /// </summary>
        Task NoOpAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
