/*
 * Builds the Programming-service command that reads the NFMI audio quality test counters and
 * decodes the reply into an AudioQualityTestResults. CreateCommand combines the sub-command bytes
 * from the DeviceSubCommandFactory base with DecodeResponse, which the command uses to parse the
 * reply. The reply is one length byte followed by its payload, and the payload holds two counters.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiGetAudioQualityTestResultsCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetAudioQualityTestResultsV1 instead.")]
    public class NfmiGetAudioQualityTestResultsCommandFactory : DeviceSubCommandFactory, INfmiGetAudioQualityTestResultsCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<AudioQualityTestResults> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<AudioQualityTestResults>(PiccoloServiceType.Programming,
                GetSubCommandBytes(), true,
                DecodeResponse);
        }

        /// <summary>
        /// Byte 0 counts the payload bytes after it. The ArraySegment indexer is relative to the
        /// segment's offset, so index 0 is the length byte even inside a larger buffer. An empty
        /// segment fails at that first read with an index exception.
        /// </summary>
        private AudioQualityTestResults DecodeResponse(ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseAid = responseFromAid;
            byte length = responseAid[0];
            // Six payload bytes are needed for the two three-byte counters.
            if (length < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Adds one for the length byte itself, so a length of 6 needs at least 7 bytes.
            int expectedBytes = length + 1;
            if (responseAid.Count < expectedBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Bytes after this reply go back to the caller. A length above 6 is accepted, and its
            // extra payload bytes are skipped unread.
            remainingBytes = responseFromAid.Skip(expectedBytes);

            // Each counter is three bytes on the wire. A zero byte is placed first to make the
            // four bytes GetInt reads at offset 0. Bytes 1–3 give the good frame count and bytes
            // 4–6 the lost frame count.
            int goodFrameCount = new byte[] {0x00, responseAid[1], responseAid[2], responseAid[3]}
                .GetInt(0);
            int numberOfLostFrames = new byte[] {0x00, responseAid[4], responseAid[5], responseAid[6]}
                .GetInt(0);

            return new AudioQualityTestResults(goodFrameCount, numberOfLostFrames);
        }

        /// <inheritdoc />
        public override byte CommandCode => 0x0D;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 13;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;
    }
}
