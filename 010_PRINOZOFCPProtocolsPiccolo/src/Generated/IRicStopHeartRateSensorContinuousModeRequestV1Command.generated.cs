/*
 * Describes the RIC request that stops the heart rate sensor's continuous mode. It takes no
 * arguments and returns a byte.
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
    [ParameterProvider(RicParameterNames.StopHeartRateSensorContinuousModeRequest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicStopHeartRateSensorContinuousModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Unlike the start request, no sample count is passed. The byte result comes back through
        /// the awaited task or through IPiccoloCommand&lt;byte&gt;.
        /// </summary>
        Task<byte> StopHeartRateSensorContinuousModeRequestAsync();
        IPiccoloCommand<byte> CreateCommand();
    }
}
