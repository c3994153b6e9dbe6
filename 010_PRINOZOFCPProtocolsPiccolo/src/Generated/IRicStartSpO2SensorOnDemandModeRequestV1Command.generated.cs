/*
 * Describes the RIC request that starts the SpO2 sensor in on-demand mode for a given number of
 * samples.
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
    [ParameterProvider(RicParameterNames.StartSpO2SensorOnDemandModeRequest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicStartSpO2SensorOnDemandModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The ushort sample count caps a request at 65,535 samples, and the reply is one byte.
        /// IRicStopSpO2SensorOnDemandModeRequestV1Command holds the matching stop request.
        /// </summary>
        Task<byte> StartSpO2SensorOnDemandModeRequestAsync(ushort numberOfSamples);
        IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples);
    }
}
