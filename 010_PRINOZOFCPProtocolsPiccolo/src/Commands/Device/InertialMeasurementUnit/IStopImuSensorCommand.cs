/*
 * Contract for stopping an IMU sensor. It mirrors the start command but takes no sample count.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.StopSensorModeRequestV1 instead.")]
    public interface IStopImuSensorCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Like the start call, it returns an int.
        /// </summary>
        Task<int> StopImuSensorAsync(
            ImuSensorType type,
            ImuSensorMode mode);
    }
}
