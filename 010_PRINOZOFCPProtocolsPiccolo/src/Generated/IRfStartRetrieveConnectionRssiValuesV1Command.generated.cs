/*
 * Describes a parameterless command that starts retrieval of RSSI values for a connection.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartRetrieveConnectionRssiValues)]
    [ParameterProvider(RfParameterNames.StartRetrieveConnectionRssiValues, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartRetrieveConnectionRssiValuesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// No value comes back from the awaited task, which matches the INullResponse type of
        /// CreateCommand. RSSI values are not among the results of this interface.
        /// </summary>
        Task StartRetrieveConnectionRssiValuesAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
