/*
 * Describes the RIC request that stops the temperature sensor's on-demand mode, with no arguments
 * and a byte result.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicStartSensorModeRequest)]
    [ParameterProvider(RicParameterNames.StopTemperatureSensorOnDemandModeRequest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicStopTemperatureSensorOnDemandModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// This pairs with IRicStartTemperatureSensorOnDemandModeRequestV1Command, which takes the
        /// ushort sample count. Both return one byte through the task or through
        /// IPiccoloCommand&lt;byte&gt;.
        /// </summary>
        Task<byte> StopTemperatureSensorOnDemandModeRequestAsync();
        IPiccoloCommand<byte> CreateCommand();
    }
}
