/*
 * Builds the Programming-service command that reads the NFMI control flags and turns the reply
 * into an NfmiControlFlags value. CreateCommand pairs the base class's sub-command bytes with
 * DecodeResponse. The decoder checks the length-prefixed reply, returns what follows it and reads
 * a 16-bit value from the start of the payload.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiGetControlFlagsCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetControlFlagsV1 instead.")]
    public class NfmiGetControlFlagsCommandFactory : DeviceSubCommandFactory, INfmiGetControlFlagsCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x03;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<NfmiControlFlags> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<NfmiControlFlags>(PiccoloServiceType.Programming,
                GetSubCommandBytes(), true,
                DecodeResponse);
        }

        /// <summary>
        /// Byte 0 of the reply counts the payload bytes that follow, and the flags are the first
        /// two payload bytes. An empty segment fails at the length read.
        /// </summary>
        private NfmiControlFlags DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseAid = responseFromAid;
            byte length = responseAid[0];
            // Two payload bytes is the minimum that can hold the 16-bit flags value.
            if (length < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Adds one for the length byte. A length of 2 therefore needs at least 3 bytes, which
            // guarantees that bytes 1 and 2 exist for the read below.
            int expectedBytes = length + 1;
            if (responseAid.Count < expectedBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Anything after this reply is handed back. Payload beyond the first two bytes is
            // skipped, not decoded.
            remainingBytes = responseFromAid.Skip(expectedBytes);
            return (NfmiControlFlags)responseAid.GetUInt16(1);
        }

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 3;
    }
}
