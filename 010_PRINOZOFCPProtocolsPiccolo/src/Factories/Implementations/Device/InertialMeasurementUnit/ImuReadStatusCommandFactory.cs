/*
 * Builds the IMU status read: sub-command 2 of the inertial measurement unit device commands, with
 * no input bytes, its reply turned into ImuStatusFlags by a private decoder. The decoder follows
 * the same length-prefixed layout as the event-notification status read. Byte 0 counts the data
 * bytes, byte 1 holds the flags, and everything after the counted block is returned as
 * remainingBytes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetStatusV1 instead.")]
    public class ImuReadStatusCommandFactory : DeviceSubCommandFactory, IImuReadStatusCommandFactory
    {
        public override byte CommandCode { get; } = 2;

        public override int CapabilityBitIndex { get; } = 2;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.InertialMeasurementUnit;

        //
        // IImuReadStatusCommandFactory implementation
        //

        public IPiccoloCommand<ImuStatusFlags> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<ImuStatusFlags>(PiccoloServiceType.Programming,
                                                                           GetSubCommandBytes(),
                                                                           false,
                                                                           DecodeResponse);
        }

        /// <summary>
        /// Example: [01, 0C, FF] gives dataLength 1 and totalLength 2; the flags come from 0C and
        /// remainingBytes is [FF]. [00] is rejected as an invalid length, and [04, 0C] as
        /// insufficient data, since 4 data bytes were announced but 1 arrived.
        /// </summary>
        private ImuStatusFlags DecodeResponse(ArraySegment<byte> responseFromAid,
                                              out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseBytes = responseFromAid;

            // The response will be at least dataLength + 1 bytes
            var dataLength = responseBytes[0];
            if (dataLength < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                                                      "The aid returned an invalid length field in response to a command: " +
                                                      responseFromAid.ToHexString(" "));
            }

            var totalLength = dataLength + 1;
            if (responseBytes.Count < totalLength)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                                                      "The aid returned insufficient data in response to a command: " +
                                                      responseFromAid.ToHexString(" "));
            }

            // Bytes past the counted block are left for the caller, not treated as an error.
            remainingBytes = responseFromAid.Skip(totalLength);
            return (ImuStatusFlags) responseBytes[1];
        }
    }
}
