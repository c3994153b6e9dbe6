/*
 * Describes the RIC status query, which returns an IRicGetStatusV1Response.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicGetStatusV1)]
    [ParameterProvider(RicParameterNames.GetStatus, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicGetStatusV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// This takes no arguments. The response splits the status into five bools and also keeps
        /// the raw bytes through GetBytes.
        /// </summary>
        Task<IRicGetStatusV1Response> GetStatusAsync();
        IPiccoloCommand<IRicGetStatusV1Response> CreateCommand();
    }
}
