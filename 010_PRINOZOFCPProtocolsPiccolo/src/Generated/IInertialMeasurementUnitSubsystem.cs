/*
 * Groups the IMU commands, one property per command and version, so callers reach each command
 * through this subsystem.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInertialMeasurementUnitSubsystem
    {
        IImuGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        IImuGetControlFlagsV1Command GetControlFlagsV1 { get; }

        IImuGetSleepMonitoringStatusV1Command GetSleepMonitoringStatusV1 { get; }

        IImuGetStatusV1Command GetStatusV1 { get; }

        IImuNoOpV1Command NoOpV1 { get; }

        IImuReadTestModeDataV1Command ReadTestModeDataV1 { get; }

        IImuRefreshAutoSleepTimeoutV1Command RefreshAutoSleepTimeoutV1 { get; }

        /// <summary>
        /// Both versions of set-control-flags are exposed; V1 takes an optional force byte and V1a
        /// does not, and each uses its own flag enum.
        /// </summary>
        IImuSetControlFlagsV1Command SetControlFlagsV1 { get; }

        IImuSetControlFlagsV1aCommand SetControlFlagsV1a { get; }

        IImuSetTestModeV1Command SetTestModeV1 { get; }

        /// <summary>
        /// The sensor-mode and stream stop commands take the same arguments as their starts, while
        /// the respiratory-rate stop takes none.
        /// </summary>
        IImuStartRespiratoryRateOnDemandRequestV1Command StartRespiratoryRateOnDemandRequestV1 { get; }

        IImuStartSensorModeRequestV1Command StartSensorModeRequestV1 { get; }

        IImuStartSleepMonitoringV1Command StartSleepMonitoringV1 { get; }

        IImuStartStreamV1Command StartStreamV1 { get; }

        IImuStopRespiratoryRateOnDemandRequestV1Command StopRespiratoryRateOnDemandRequestV1 { get; }

        IImuStopSensorModeRequestV1Command StopSensorModeRequestV1 { get; }

        IImuStopSleepMonitoringV1Command StopSleepMonitoringV1 { get; }

        IImuStopStreamV1Command StopStreamV1 { get; }
    }
}
