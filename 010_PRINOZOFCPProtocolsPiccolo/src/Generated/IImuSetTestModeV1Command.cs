/*
 * Configures IMU test mode with eight settings: a mode, an output data rate, a high-performance
 * mode and a full scale, each for both the accelerometer and the gyroscope.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuSetTestModeV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Only the full scales use distinct enum types. The mode, data-rate and high-performance
        /// pairs each share one type, so swapping the accelerometer and gyroscope values in those
        /// pairs still compiles.
        /// </summary>
        Task SetTestModeAsync(ImuTestModes accelerometerMode, ImuTestModes gyroscopeMode, ImuOutputDataRates accelerometerDataRate, ImuOutputDataRates gyroscopeDataRate, ImuHighPerformanceModes accelerometerHighPerformanceMode, ImuHighPerformanceModes gyroscopeHighPerformanceMode, ImuAccelerometerFullScales accelerometerFullScale, ImuGyroscopeFullScales gyroscopeFullScale);

        IPiccoloCommand<INullResponse> CreateCommand(ImuTestModes accelerometerMode, ImuTestModes gyroscopeMode, ImuOutputDataRates accelerometerDataRate, ImuOutputDataRates gyroscopeDataRate, ImuHighPerformanceModes accelerometerHighPerformanceMode, ImuHighPerformanceModes gyroscopeHighPerformanceMode, ImuAccelerometerFullScales accelerometerFullScale, ImuGyroscopeFullScales gyroscopeFullScale);
    }
}
