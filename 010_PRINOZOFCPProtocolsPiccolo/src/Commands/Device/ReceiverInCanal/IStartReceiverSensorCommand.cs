/*
 * Contract for starting a receiver sensor such as HeartRate in OnDemand or Continuous mode.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.")]
    public interface IStartReceiverSensorCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// numberOfSamples is passed in either mode, and the call returns an int.
        /// </summary>
        Task<int> StartReceiverSensorAsync(
           ReceiverSensorType type,
           ReceiverSensorMode mode,
           int numberOfSamples);
    }
}
