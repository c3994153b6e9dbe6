/*
 * Describes the V2 command that starts RSSI retrieval. Unlike
 * IRfStartRetrieveConnectionRssiValuesV1Command, it registers under the StartRetrieveRssi
 * parameter name.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartRetrieveRssiV2)]
    [ParameterProvider(RfParameterNames.StartRetrieveRssi, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartRetrieveRssiV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// This takes no arguments and returns nothing beyond completion, on both the awaited path
        /// and the CreateCommand path.
        /// </summary>
        Task StartRetrieveRssiAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
