/*
 * Describes the RIC request that starts the heart rate sensor in continuous mode for a given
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
    [ParameterProvider(RicParameterNames.StartHeartRateSensorContinuousModeRequest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicStartHeartRateSensorContinuousModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// numberOfSamples is a ushort, 0 to 65,535. The result is a single byte rather than a
        /// typed response, and CreateCommand is typed IPiccoloCommand&lt;byte&gt; to match.
        /// </summary>
        Task<byte> StartHeartRateSensorContinuousModeRequestAsync(ushort numberOfSamples);
        IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples);
    }
}
