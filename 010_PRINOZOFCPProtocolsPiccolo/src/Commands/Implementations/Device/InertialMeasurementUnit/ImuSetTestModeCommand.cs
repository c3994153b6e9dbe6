/*
 * Puts the IMU into a test configuration. The test mode, output data rate, high-performance
 * disable flag and full scale, for both accelerometer and gyroscope, are passed to the factory in
 * one call. The processor then executes the resulting command, and no data is returned.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.SetTestModeV1 instead.")]
    public class ImuSetTestModeCommand : IImuSetTestModeCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IImuSetTestModeCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Argument order matters, because CreateCommand receives these parameters in exactly this
        /// order. Accelerometer and gyroscope values of the same type can be swapped without a
        /// compile error: the two ImuTestMode values, the two ImuOutputDataRate values and the two
        /// booleans.
        /// </summary>
        public async Task SetImuTestModeAsync(
            ImuTestMode accelerometerTestModeId,
            ImuTestMode gyroscopeTestModeId,
            ImuOutputDataRate accelerometerDataRateId,
            ImuOutputDataRate gyroscopeDataRateId,
            bool disableAccelerometerHighPerfromanceMode,
            bool disableGyroscopeHighPerformanceMode,
            ImuAccelerometerFullScale accelerometerFullScaleId,
            ImuGyroscopeFullScale gyroscopeFullScalId)
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(
                accelerometerTestModeId,
                gyroscopeTestModeId,
                accelerometerDataRateId,
                gyroscopeDataRateId,
                disableAccelerometerHighPerfromanceMode,
                disableGyroscopeHighPerformanceMode,
                accelerometerFullScaleId,
                gyroscopeFullScalId);
            await _commandProcessor.ExecuteCommandAsync<INullResponse>(command).ConfigureAwait(false);
        }
    }
}
