/*
 * Contract for putting the IMU accelerometer and gyroscope into a test configuration with a single
 * call.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.SetTestModeV1 instead.")]
    public interface IImuSetTestModeCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Most settings come in accelerometer-then-gyroscope pairs. Full scale uses a separate
        /// enum per sensor. Keep the misspelled parameter names, because callers using named
        /// arguments depend on them.
        /// </summary>
        Task SetImuTestModeAsync(
            ImuTestMode accelerometerTestModeId,
            ImuTestMode gyroscopeTestModeId,
            ImuOutputDataRate accelerometerDataRateId,
            ImuOutputDataRate gyroscopeDataRateId,
            bool disableAccelerometerHighPerfromanceMode,
            bool disableGyroscopeHighPerformanceMode,
            ImuAccelerometerFullScale accelerometerFullScaleId,
            ImuGyroscopeFullScale gyroscopeFullScalId);
    }
}
