/*
 * Declares how to get a single Piccolo command that applies an IMU test-mode setup. Its response
 * is typed as INullResponse, and the command code and capability bit contracts come with it.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.SetTestModeV1 instead.")]
    public interface IImuSetTestModeCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The arguments come in accelerometer-then-gyroscope pairs: test mode, output data rate, a
        /// high-performance disable flag, then full scale. Neighbouring arguments of the same type
        /// still compile if swapped, so keep the order when calling. The two ImuTestMode values,
        /// the two ImuOutputDataRate values and the two bools are such pairs.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(ImuTestMode accelerometerTestModeId, ImuTestMode gyroscopeTestModeId,
            ImuOutputDataRate accelerometerDataRateId, ImuOutputDataRate gyroscopeDataRateId, bool disableAccelerometerHighPerfromanceMode,
            bool disableGyroscopeHighPerformanceMode, ImuAccelerometerFullScale accelerometerFullScaleId,
            ImuGyroscopeFullScale gyroscopeFullScalId);
    }
}
