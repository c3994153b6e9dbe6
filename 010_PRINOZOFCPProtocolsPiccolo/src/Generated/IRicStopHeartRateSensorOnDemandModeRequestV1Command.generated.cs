/*
 * Describes the RIC request that stops the heart rate sensor's on-demand mode, with no arguments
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
    [ParameterProvider(RicParameterNames.StopHeartRateSensorOnDemandModeRequest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicStopHeartRateSensorOnDemandModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Its parameter name, StopHeartRateSensorOnDemandModeRequest, is what separates it from
        /// the continuous-mode stop request, which has the same signature.
        /// </summary>
        Task<byte> StopHeartRateSensorOnDemandModeRequestAsync();
        IPiccoloCommand<byte> CreateCommand();
    }
}
