/*
 * Each extension stops one receiver sensor by passing a fixed type and mode pair to
 * IStopReceiverSensorCommand.StopReceiverSensorAsync, and it returns the int result unchanged.
 * Unlike the start helpers, no sample count is passed. The four pairs match the start helpers one
 * for one, so every start helper has a stop counterpart that sends the same type and mode.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.", false)]
    public static class StopReceiverSensorCommandExtensions
    {
        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.", false)]
        public static Task<int> StopHeartRateSensorContinuousAsync(this IStopReceiverSensorCommand stopReceiverSensorCommand)
        {
            // Continuous heart rate is the only continuous-mode stop. The other three helpers all
            // pass OnDemand.
            return stopReceiverSensorCommand.StopReceiverSensorAsync(ReceiverSensorType.HeartRate, ReceiverSensorMode.Continuous);
        }

        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.", false)]
        public static Task<int> StopHeartRateSensorOnDemandAsync(this IStopReceiverSensorCommand stopReceiverSensorCommand)
        {
            return stopReceiverSensorCommand.StopReceiverSensorAsync(ReceiverSensorType.HeartRate, ReceiverSensorMode.OnDemand);
        }

        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.", false)]
        public static Task<int> StopSpO2SensorOnDemandAsync(this IStopReceiverSensorCommand stopReceiverSensorCommand)
        {
            return stopReceiverSensorCommand.StopReceiverSensorAsync(ReceiverSensorType.SpO2, ReceiverSensorMode.OnDemand);
        }

        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.", false)]
        public static Task<int> StopTemperatureSensorOnDemandAsync(this IStopReceiverSensorCommand stopReceiverSensorCommand)
        {
            return stopReceiverSensorCommand.StopReceiverSensorAsync(ReceiverSensorType.Temperature, ReceiverSensorMode.OnDemand);
        }
    }
}
