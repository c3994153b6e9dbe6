/*
 * Contract for starting an IMU sensor of a given type in OnDemand or Periodic mode.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.StartSensorModeRequestV1 instead.")]
    public interface IStartImuSensorCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// numberOfSamples is passed in either mode, and the call returns an int.
        /// </summary>
        Task<int> StartImuSensorAsync(
            ImuSensorType type,
            ImuSensorMode mode,
            int numberOfSamples);
    }
}
