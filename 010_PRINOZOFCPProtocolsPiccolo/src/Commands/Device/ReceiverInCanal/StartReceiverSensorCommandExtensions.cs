/*
 * Shorthand extension methods start one receiver sensor each. Every method passes a fixed sensor
 * type and mode pair, plus the caller's sample count, to
 * IStartReceiverSensorCommand.StartReceiverSensorAsync. None adds checks of its own, so validating
 * numberOfSamples and interpreting the returned int are left to the wrapped command. Every member
 * carries Obsolete with the error flag set to false, so callers get a compiler warning rather than
 * an error.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.", false)]
    public static class StartReceiverSensorCommandExtensions
    {
        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.", false)]
        public static Task<int> StartHeartRateSensorContinuousAsync(this IStartReceiverSensorCommand startReceiverSensorCommand, int numberOfSamples)
        {
            // Heart rate is the only sensor started in continuous mode here. SpO2 and temperature
            // have on-demand starters only.
            return startReceiverSensorCommand.StartReceiverSensorAsync(ReceiverSensorType.HeartRate, ReceiverSensorMode.Continuous, numberOfSamples);
        }

        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.", false)]
        public static Task<int> StartHeartRateSensorOnDemandAsync(this IStartReceiverSensorCommand startReceiverSensorCommand, int numberOfSamples)
        {
            return startReceiverSensorCommand.StartReceiverSensorAsync(ReceiverSensorType.HeartRate, ReceiverSensorMode.OnDemand, numberOfSamples);
        }

        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.", false)]
        public static Task<int> StartSpO2SensorOnDemandAsync(this IStartReceiverSensorCommand startReceiverSensorCommand, int numberOfSamples)
        {
            return startReceiverSensorCommand.StartReceiverSensorAsync(ReceiverSensorType.SpO2, ReceiverSensorMode.OnDemand, numberOfSamples);
        }

        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.", false)]
        public static Task<int> StartTemperatureSensorOnDemandAsync(this IStartReceiverSensorCommand startReceiverSensorCommand, int numberOfSamples)
        {
            return startReceiverSensorCommand.StartReceiverSensorAsync(ReceiverSensorType.Temperature, ReceiverSensorMode.OnDemand, numberOfSamples);
        }
    }
}
