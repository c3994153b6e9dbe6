/*
 * Builds the IMU stop-sensor command: sub-command 9 carrying a sensor type and mode, whose reply's
 * first byte is returned as an int and the rest passed on, the same decoding as the start-sensor
 * factory. Its CapabilityBitIndex comes from AddressRange.GetBitCount(1, 1) on each read.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.StopSensorModeRequestV1 instead.")]
    public class StopImuSensorCommandFactory : DeviceSubCommandFactory, IStopImuSensorCommandFactory
    {
        public override byte CommandCode => 9;

        public override int CapabilityBitIndex => AddressRange.GetBitCount(1, 1);

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.InertialMeasurementUnit;

        public IPiccoloCommand<int> CreateCommand(ImuSensorType type,
                                                  ImuSensorMode mode)
        {
            // The leading 2 equals the number of bytes after it; no sample count is sent, so the
            // input is two bytes shorter than the start command's.
            byte[] inputBytes =
                {
                    2,
                    (byte) type,
                    (byte) mode
                };

            return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming,
                                                                GetSubCommandBytes(inputBytes),
                                                                false,
                                                                DecodeResponse);
        }

        private int DecodeResponse(ArraySegment<byte> responseFromAid,
                                   out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseBytes = responseFromAid;
            // At least one byte is required because byte 0 is the whole result; a reply such as
            // [05, 09] returns 5 and leaves the bytes after the first for the caller.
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
