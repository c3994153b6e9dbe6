/*
 * Builds the IMU test-mode command: sub-command 5 whose eight input bytes give four
 * accelerometer/gyroscope pairs in turn (test mode, output data rate, high-performance setting and
 * full scale), and whose reply is decoded as INullResponse. Each enum goes in as its byte cast.
 * This input has no leading count byte, unlike the sub-commands that carry one.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.SetTestModeV1 instead.")]
    public class ImuSetTestModeCommandFactory : DeviceSubCommandFactory, IImuSetTestModeCommandFactory
    {
        public override byte CommandCode { get; } = 5;

        public override int CapabilityBitIndex { get; } = 5;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.InertialMeasurementUnit;

        /// <summary>
        ///     For the IMU sensor to function correctly, <paramref name="accelerometerDataRateId" /> must equal
        ///     <paramref name="gyroscopeDataRateId" />.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(ImuTestMode accelerometerTestModeId,
                                                            ImuTestMode gyroscopeTestModeId,
                                                            ImuOutputDataRate accelerometerDataRateId,
                                                            ImuOutputDataRate gyroscopeDataRateId,
                                                            bool disableAccelerometerHighPerfromanceMode,
                                                            bool disableGyroscopeHighPerformanceMode,
                                                            ImuAccelerometerFullScale accelerometerFullScaleId,
                                                            ImuGyroscopeFullScale gyroscopeFullScalId)
        {
            // Byte order: 0 is the accelerometer test mode, 1 the gyroscope test mode, 2 and 3 the
            // data rates, 4 and 5 the high-performance bytes, 6 and 7 the full scales. Nothing
            // here checks that the two data rates match as the summary requires, so that is left
            // to the caller.
            var inputBytes = new[]
                                 {
                                     (byte) accelerometerTestModeId,
                                     (byte) gyroscopeTestModeId,
                                     (byte) accelerometerDataRateId,
                                     (byte) gyroscopeDataRateId,
                                     // General practice is to use positive logic and have user invert variable
                                     // if necessary, however customer requirement is to have negative logic, thus
                                     // the inversion.
                                     Convert.ToByte(!disableAccelerometerHighPerfromanceMode),
                                     Convert.ToByte(!disableGyroscopeHighPerformanceMode),
                                     (byte) accelerometerFullScaleId,
                                     (byte) gyroscopeFullScalId
                                 };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                                                                           GetSubCommandBytes(inputBytes),
                                                                           true);
        }
    }
}
