/*
 * Lists the receiver subsystem's commands as read-only properties. Control flags come in V1 and
 * V1a for both get and set, and the sensor requests form four start and stop pairs: heart rate
 * continuous, heart rate on demand, SpO2 on demand and temperature on demand.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IReceiverSubsystem
    {
        IRicGetCapabilitiesV1Command GetCapabilitiesV1 { get; }
        IRicGetControlFlagsV1Command GetControlFlagsV1 { get; }
        IRicGetControlFlagsV1aCommand GetControlFlagsV1a { get; }
        IRicGetStatusV1Command GetStatusV1 { get; }
        IRicNoOpV1Command NoOpV1 { get; }
        IRicSetControlFlagsV1Command SetControlFlagsV1 { get; }
        IRicSetControlFlagsV1aCommand SetControlFlagsV1a { get; }
        /// <summary>
        /// Each Start property has a Stop counterpart with the same sensor and mode in its name,
        /// and the Stop properties below keep the same order.
        /// </summary>
        IRicStartHeartRateSensorContinuousModeRequestV1Command StartHeartRateSensorContinuousModeRequestV1 { get; }
        IRicStartHeartRateSensorOnDemandModeRequestV1Command StartHeartRateSensorOnDemandModeRequestV1 { get; }
        IRicStartSpO2SensorOnDemandModeRequestV1Command StartSpO2SensorOnDemandModeRequestV1 { get; }
        IRicStartTemperatureSensorOnDemandModeRequestV1Command StartTemperatureSensorOnDemandModeRequestV1 { get; }
        IRicStopHeartRateSensorContinuousModeRequestV1Command StopHeartRateSensorContinuousModeRequestV1 { get; }
        IRicStopHeartRateSensorOnDemandModeRequestV1Command StopHeartRateSensorOnDemandModeRequestV1 { get; }
        IRicStopSpO2SensorOnDemandModeRequestV1Command StopSpO2SensorOnDemandModeRequestV1 { get; }
        IRicStopTemperatureSensorOnDemandModeRequestV1Command StopTemperatureSensorOnDemandModeRequestV1 { get; }
    }
}
