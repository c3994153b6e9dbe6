/*
 * Builds the Programming-service command that reads NFMI RSSI test results and decodes two 32-bit
 * values from the reply. CreateCommand passes the base class's sub-command bytes and
 * DecodeResponse to the command. The decoder checks the length-prefixed reply, returns the
 * trailing bytes and reads both values from fixed offsets.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiGetRssiTestResultsCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetRssiTestResultsV1 instead.")]
    public class NfmiGetRssiTestResultsCommandFactory : DeviceSubCommandFactory, INfmiGetRssiTestResultsCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<(int currentRssi, int minimumRssi)> CreateCommand()
        {
            return
                new ExtendedPacketizationPiccoloCommand<(int minimumRssi, int maximumRssi)>(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(), true,
                    DecodeResponse);
        }

        /// <summary>
        /// Returns a pair holding the value read at segment offset 1 first and the value at offset
        /// 5 second. Byte 0 is the payload length.
        /// </summary>
        private (int, int) DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseAid = responseFromAid;
            byte length = responseAid[0];
            // Eight payload bytes hold the two four-byte values.
            if (length < 8)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Adds one for the length byte, so a length of 8 needs at least 9 bytes, covering
            // offsets 0 through 8.
            int expectedBytes = length + 1;
            if (responseAid.Count < expectedBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Bytes past the reply are handed back. Payload beyond eight bytes is skipped unread.
            remainingBytes = responseFromAid.Skip(expectedBytes);

            // Reads straight from the segment view, so offsets count from the length byte: bytes
            // 1–4 give the first value and bytes 5–8 the second.
            int minRssi = responseAid.GetInt(1);
            int maxRssi = responseAid.GetInt(5);
            return (minRssi, maxRssi);
        }

        /// <inheritdoc />
        public override byte CommandCode => 0x09;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 9;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;
    }
}
