/*
 * Describes the RIC request that stops the SpO2 sensor's on-demand mode, taking nothing and
 * returning a byte.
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
    [ParameterProvider(RicParameterNames.StopSpO2SensorOnDemandModeRequest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicStopSpO2SensorOnDemandModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// This returns Task&lt;byte&gt; rather than a plain Task, so callers can read the single
        /// byte of the reply. CreateCommand is typed the same way.
        /// </summary>
        Task<byte> StopSpO2SensorOnDemandModeRequestAsync();
        IPiccoloCommand<byte> CreateCommand();
    }
}
