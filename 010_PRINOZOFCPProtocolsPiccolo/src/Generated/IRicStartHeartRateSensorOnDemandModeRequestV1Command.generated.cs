/*
 * Describes the RIC request that starts the heart rate sensor in on-demand mode for a given number
 * of samples.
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
    [ParameterProvider(RicParameterNames.StartHeartRateSensorOnDemandModeRequest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicStartHeartRateSensorOnDemandModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// This has the same shape as the continuous-mode start: a ushort sample count in and a
        /// byte out. The parameter name StartHeartRateSensorOnDemandModeRequest is what tells the
        /// two apart.
        /// </summary>
        Task<byte> StartHeartRateSensorOnDemandModeRequestAsync(ushort numberOfSamples);
        IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples);
    }
}
