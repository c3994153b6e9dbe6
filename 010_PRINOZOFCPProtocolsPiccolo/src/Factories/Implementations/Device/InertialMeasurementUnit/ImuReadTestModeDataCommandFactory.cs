/*
 * Builds the IMU test-mode data read: sub-command 6 carrying the requested accelerometer and
 * gyroscope reading counts, whose reply is split into two raw byte arrays wrapped in
 * ImuTestModeData. CreateCommand checks the counts and builds a decoder closure over them, so each
 * command expects exactly the layout it asked for. Unlike the status reads, the reply here has no
 * leading length byte.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.ReadTestModeDataV1 instead.")]
    public class ImuReadTestModeDataCommandFactory : DeviceSubCommandFactory, IImuReadTestModeDataCommandFactory
    {
        public override byte CommandCode => 6;

        protected override DeviceCommandType CommandType => DeviceCommandType.InertialMeasurementUnit;

        //
        // IImuReadTestModeDataCommandFactory interface
        //

        public IPiccoloCommand<ImuTestModeData> CreateCommand(int accelerometerCount,
                                                              int gyroscopeCount)
        {
            // Each reading is 6 bytes, so the cap of 82 readings bounds the reply at 492 data
            // bytes; the check is on the sum, and with non-negative counts it also keeps each
            // count within a byte.
            if (accelerometerCount + gyroscopeCount > 82)
            {
                throw new ArgumentOutOfRangeException(nameof(accelerometerCount),
                                                      "The total number of accelerometer and gryoscope readings must be 82 or less to fit in a single Piccolo packet.");
            }

            // Unlike most inputs in this group, there is no leading count byte: just the
            // accelerometer count, then the gyroscope count.
            var inputBytes = new[]
                                 {
                                     (byte) accelerometerCount,
                                     (byte) gyroscopeCount
                                 };

            var subCommandBytes = GetSubCommandBytes(inputBytes);
            return new ExtendedPacketizationPiccoloCommand<ImuTestModeData>(PiccoloServiceType.Programming,
                                                                            subCommandBytes,
                                                                            true,
                                                                            CreateResponseDecoder(accelerometerCount, gyroscopeCount));
        }

        /// <summary>
        /// Returning a lambda instead of using an instance method lets the counts travel with the
        /// command, since the reply carries no header saying how many readings it holds. Example:
        /// counts 2 and 3 need 12 + 18 = 30 bytes; bytes 0 to 11 become accelerometerData, 12 to 29
        /// become gyroscopeData, and anything from byte 30 on is remainingBytes.
        /// </summary>
        private static ExtendedPacketizationPiccoloCommand<ImuTestModeData>.ResponseDecoder
            CreateResponseDecoder(int accelerometerCount,
                                  int gyroscopeCount)
        {
            return (ArraySegment<byte> responseFromAid,
                    out ArraySegment<byte> remainingBytes) =>
                   {
                       IReadOnlyList<byte> responseBytes = responseFromAid;

                       // Each accelerometer or gyroscope reading is 6 bytes
                       var bytesInAccelerometerReadings = accelerometerCount * 6;
                       var bytesInGyroscopeReadings = gyroscopeCount * 6;
                       var totalLength = bytesInAccelerometerReadings + bytesInGyroscopeReadings;
                       // A short reply throws InvalidOperationException here, not the
                       // ArgumentOutOfRangeException the other decoders use; a longer reply passes
                       // and its tail is handed on.
                       if (responseBytes.Count < totalLength)
                       {
                           throw new InvalidOperationException("Aid returned result of incorrect length: " +
                                                               responseBytes.ToHexString(" "));
                       }

                       remainingBytes = responseFromAid.Skip(totalLength);

                       var accelerometerData = new byte[bytesInAccelerometerReadings];
                       var gyroscopeData = new byte[bytesInGyroscopeReadings];
                       Array.Copy(responseBytes.AsArray(),
                                  0,
                                  accelerometerData,
                                  0,
                                  accelerometerData.Length);
                       Array.Copy(responseBytes.AsArray(),
                                  bytesInAccelerometerReadings,
                                  gyroscopeData,
                                  0,
                                  gyroscopeData.Length);

                       return new ImuTestModeData(accelerometerData, gyroscopeData);
                   };
        }

        public override int CapabilityBitIndex { get; } = 6;
    }
}
