/*
 * Describes the RIC request that starts the temperature sensor in on-demand mode for a given
 * number of samples.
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
    [ParameterProvider(RicParameterNames.StartTemperatureSensorOnDemandModeRequest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicStartTemperatureSensorOnDemandModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// This shares the byte result and ushort argument of the other sensor start requests. Only
        /// its method name and the parameter name StartTemperatureSensorOnDemandModeRequest set it
        /// apart.
        /// </summary>
        Task<byte> StartTemperatureSensorOnDemandModeRequestAsync(ushort numberOfSamples);
        IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples);
    }
}
