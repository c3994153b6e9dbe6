/*
 * Contract for stopping a receiver sensor. It mirrors the start command without a sample count.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.")]
    public interface IStopReceiverSensorCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Like the start call, it returns an int.
        /// </summary>
        Task<int> StopReceiverSensorAsync(
            ReceiverSensorType type,
            ReceiverSensorMode mode);
    }
}
