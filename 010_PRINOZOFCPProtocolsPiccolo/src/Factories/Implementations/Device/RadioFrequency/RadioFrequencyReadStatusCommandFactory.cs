/*
 * Builds the Programming-service command that reads the radio-frequency status and decodes it into
 * a RadioStatuses value. CreateCommand supplies the base class's sub-command bytes and
 * DecodeResponse. The decoder checks a length-prefixed reply, hands back the bytes that follow it
 * and casts the first payload byte.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    /// <inheritdoc cref="IRadioFrequencyReadStatusCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetStatusV1a instead.")]
    public class RadioFrequencyReadStatusCommandFactory : DeviceSubCommandFactory, IRadioFrequencyReadStatusCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<RadioStatuses> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<RadioStatuses>(PiccoloServiceType.Programming,
                GetSubCommandBytes(), true,
                DecodeResponse);
        }

        /// <summary>
        /// The reply is a length byte counting the payload, then the payload. An empty segment
        /// fails when byte 0 is read.
        /// </summary>
        private RadioStatuses DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseAid = responseFromAid;
            byte length = responseAid[0];
            // A length of zero is refused because the status must occupy at least one payload
            // byte.
            if (length < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // A length of 1 needs two bytes: the length byte and the status byte.
            int expectedBytes = length + 1;
            if (responseAid.Count < expectedBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Payload bytes after the first are skipped along with the reply, not decoded.
            remainingBytes = responseFromAid.Skip(expectedBytes);

            // The status byte is cast directly to the enum, so a value with no named member still
            // comes through as its number.
            return (RadioStatuses) responseAid[1];
        }

        /// <inheritdoc />
        public override byte CommandCode => 0x02;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 2;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;
    }
}
