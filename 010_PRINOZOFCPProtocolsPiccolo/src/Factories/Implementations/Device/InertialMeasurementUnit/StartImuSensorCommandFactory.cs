/*
 * Builds the IMU start-sensor command: sub-command 8 carrying a sensor type, a sensor mode and a
 * 16-bit sample count, whose one-byte reply is returned as an int. DecodeResponse takes byte 0 of
 * the reply and passes the rest on as remainingBytes; unlike the status reads, there is no length
 * prefix to validate. CapabilityBitIndex is computed through AddressRange.GetBitCount on each read
 * rather than being a literal.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.IntertialMeasurementUnit;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.StartSensorModeRequestV1 instead.")]
    public class StartImuSensorCommandFactory : DeviceSubCommandFactory, IStartImuSensorCommandFactory
    {
        public override byte CommandCode => 8;

        public override int CapabilityBitIndex => AddressRange.GetBitCount(0, 8);

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.InertialMeasurementUnit;

        public IPiccoloCommand<int> CreateCommand(ImuSensorType type,
                                                  ImuSensorMode mode,
                                                  int numberOfSamples)
        {
            // The bounds 1 and 65535 passed to ThrowIfOutOfBounds keep the ushort cast from
            // wrapping and rule out a count of 0 or a negative count.
            numberOfSamples.ThrowIfOutOfBounds(nameof(numberOfSamples), 1, 65535);
            var numberOfSamplesValue = (ushort) numberOfSamples;

            // Five bytes: the leading 4 equals the number of bytes after it, then type, mode and
            // the count, HighByte() before LowByte().
            byte[] inputBytes =
                {
                    4,
                    (byte) type,
                    (byte) mode,
                    numberOfSamplesValue.HighByte(),
                    numberOfSamplesValue.LowByte()
                };

            return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming,
                                                                GetSubCommandBytes(inputBytes),
                                                                false,
                                                                DecodeResponse);
        }

        /// <summary>
        /// Example: a reply [03, 11, 22] returns 3 and leaves [11, 22] as remainingBytes; an empty
        /// reply throws.
        /// </summary>
        private int DecodeResponse(ArraySegment<byte> responseFromAid,
                                   out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseBytes = responseFromAid;
            if (responseBytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                                                      "The aid returned insufficient data in response to a command: " +
                                                      responseFromAid.ToHexString(" "));
            }

            remainingBytes = responseFromAid.Skip(1);
            return responseBytes[0];
        }
    }
}
