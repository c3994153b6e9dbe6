/*
 * Requests accelerometer and gyroscope samples from the IMU and decodes them into 3D points. The
 * two reading counts are checked against a limit of 85 each and 85 combined, and the reply size
 * against the SSI buffer size set at construction. The counts are then sent as a two-byte payload.
 * In the reply, all accelerometer readings come first, followed by all gyroscope readings. Each
 * reading is 6 bytes holding x, y and z as two-byte values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents the SSI wired command that gets the IMU readings from the device under test.
    /// </summary>
    public class GetImuReadingsCommand : IGetImuReadingsCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The SSI 2.0 command code to get IMU readings
        /// </summary>
        public const byte GetImuReadingsSubCommandCode = 0x02;

        /// <summary>
        /// The SSI 2.0 command code for IMU functions.
        /// </summary>
        public const byte ImuParentCommandCode = 0x27;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;
        /// <summary>
        /// This is the DUT's SSI buffer length. Twelve bytes of it are kept back, so the reply may
        /// use at most _ssiBufferSize - 12 bytes.
        /// </summary>
        private readonly int _ssiBufferSize;

        /// <summary>
        /// Creates a new instance of <see cref="GetImuReadingsCommand"/>
        /// </summary>
        /// <param name="ssiBufferSize">Size of the SSI buffer on the DUT.</param>
        public GetImuReadingsCommand(int ssiBufferSize)
        {
            // A negative buffer size is refused when the object is constructed, before any command
            // is sent.
            _ssiBufferSize = ssiBufferSize.ThrowIfNegative(nameof(ssiBufferSize));
        }

        /// <inheritdoc />
        public InertialMeasurement GetInertialMeasurementUnitReadings(int numberOfReadingsFromAccelerometer, int numberOfReadingsFromGyroscope)
        {
            numberOfReadingsFromAccelerometer.ThrowIfGreaterThan(nameof(numberOfReadingsFromAccelerometer), 85);

            numberOfReadingsFromGyroscope.ThrowIfGreaterThan(nameof(numberOfReadingsFromGyroscope), 85);

            // Each count may be up to 85 on its own, but their sum is also capped. For example, 50
            // plus 40 is refused even though each count passes the individual checks above.
            if (numberOfReadingsFromAccelerometer + numberOfReadingsFromGyroscope > 85)
            {
                throw new ArgumentException("The combined readings from accelerometer and gyroscope cannot exceed 85");
            }

            // Each reading takes 6 bytes, 2 for each of x, y and z. With 10 accelerometer and 5
            // gyroscope readings, this gives 60 + 30 = 90 bytes.
            var numberOfBytesFromAccelerometer = 6 * numberOfReadingsFromAccelerometer;
            var numberOfBytesFromGyroscope = 6 * numberOfReadingsFromGyroscope;
            var totalNumberOfBytesToBeRecieved = numberOfBytesFromAccelerometer + numberOfBytesFromGyroscope;

            // Continuing the example, a 100-byte SSI buffer allows 88 bytes, so the 90-byte
            // request is refused here before anything is sent.
            if (totalNumberOfBytesToBeRecieved > _ssiBufferSize - 12)
            {
                throw new ArgumentException(
                    "The length of result cannot exceed [SSI_Buffer_Length – 12] bytes. Consider reducing the number of readings requested.");
            }

            // Both counts are at most 85 at this point, so each fits in one byte without loss.
            var subCommandBuffer = new[] { (byte)numberOfReadingsFromAccelerometer, (byte)numberOfReadingsFromGyroscope };

            var result = _subCommandExecutor.ProcessCommand(ImuParentCommandCode, GetImuReadingsSubCommandCode, subCommandBuffer, totalNumberOfBytesToBeRecieved);

            // A sensor with zero requested readings keeps null here rather than getting an empty
            // array.
            Point3D<int>[] readingsFromAccelerometer = null;
            Point3D<int>[] readingsFromGyroscope = null;
            if (numberOfBytesFromAccelerometer != 0)
            {
                var resultFromAccelerometer = new byte[numberOfBytesFromAccelerometer];
                Array.Copy(result, 0, resultFromAccelerometer, 0, numberOfBytesFromAccelerometer);
                readingsFromAccelerometer = Read3DPointData(numberOfReadingsFromAccelerometer, resultFromAccelerometer);
            }

            if (numberOfBytesFromGyroscope != 0)
            {
                var resultFromGyroscope = new byte[numberOfBytesFromGyroscope];
                // Gyroscope data starts right after the accelerometer block. In the example above,
                // it is copied from offset 60.
                Array.Copy(result, numberOfBytesFromAccelerometer, resultFromGyroscope, 0, numberOfBytesFromGyroscope);
                readingsFromGyroscope = Read3DPointData(numberOfReadingsFromGyroscope, resultFromGyroscope);
            }

            return new InertialMeasurement(readingsFromAccelerometer, readingsFromGyroscope);
        }

        private static Point3D<int>[] Read3DPointData(int numberOfReadings, byte[] sourceArray)
        {
            var readings = new Point3D<int>[numberOfReadings];
            for (var readingCounter = 0; readingCounter < numberOfReadings; readingCounter++)
            {
                // Reading n starts at byte 6n, with x at 6n, y at 6n + 2 and z at 6n + 4. Each
                // value is read with the byte-order flag set to true.
                var xPoint = sourceArray.GetShort((readingCounter * 6), true);
                var yPoint = sourceArray.GetShort((readingCounter * 6) + 2, true);
                var zPoint = sourceArray.GetShort((readingCounter * 6) + 4, true);
                readings[readingCounter] = new Point3D<int>(TwosComplementToInt(xPoint), TwosComplementToInt(yPoint), TwosComplementToInt(zPoint));
            }

            return readings;
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.ImuGetReadingsSupport);
        }

        /// <summary>
        /// Since ~n equals -n - 1, this works out to -((-n - 1) + 1), which is n widened to int.
        /// For example, -3 gives ~(-3) = 2, then 3, then -3.
        /// </summary>
        private static int TwosComplementToInt(short numberBeforeApplyingSign)
        {
            return (~numberBeforeApplyingSign + 1) * -1;
        }
    }
}
