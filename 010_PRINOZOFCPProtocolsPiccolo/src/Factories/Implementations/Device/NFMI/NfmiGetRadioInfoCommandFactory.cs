/*
 * Builds the Programming-service command that reads NFMI radio information and decodes the reply
 * into an NfmiRadioInformation. CreateCommand supplies the base class's sub-command bytes and
 * DecodeResponse. The decoder validates the length-prefixed reply, copies the payload into its own
 * array and reads five consecutive 16-bit fields from it.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiGetRadioInfoCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetRadioInfoV1 instead.")]
    public class NfmiGetRadioInfoCommandFactory : DeviceSubCommandFactory, INfmiGetRadioInfoCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<NfmiRadioInformation> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<NfmiRadioInformation>(PiccoloServiceType.Programming,
                GetSubCommandBytes(), true,
                DecodeResponse);
        }

        /// <summary>
        /// Expects byte 0 to count the payload bytes after it. An empty segment fails at that first
        /// read.
        /// </summary>
        private NfmiRadioInformation DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseAid = responseFromAid;
            byte length = responseAid[0];
            // Ten payload bytes hold the five 16-bit fields read below. A shorter length is
            // refused.
            if (length < 10)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Adds one for the length byte, so a length of 10 needs at least 11 bytes in the
            // segment.
            int expectedBytes = length + 1;
            if (responseAid.Count < expectedBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Bytes beyond the declared payload are returned to the caller rather than decoded.
            remainingBytes = responseFromAid.Skip(expectedBytes);

            // Copies the whole payload, including any bytes beyond the ten that are read. The
            // field offsets below then start at 0 instead of 1.
            byte[] radioInformationData = new byte[length];
            for (var i = 0; i < length; i++)
            {
                radioInformationData[i] = responseAid[i + 1];
            }

            // The fields sit back to back at payload offsets 0, 2, 4, 6 and 8. With a length of
            // 12, the last two payload bytes are copied but never read.
            ushort rssiThreshold = radioInformationData.GetUInt16(0);
            ushort lostFrameDurationMs = radioInformationData.GetUInt16(2);
            ushort falseLinkTimeCount = radioInformationData.GetUInt16(4);
            ushort challengeNt1Tag = radioInformationData.GetUInt16(6);
            ushort challengeNt0Tag = radioInformationData.GetUInt16(8);

            return new NfmiRadioInformation(rssiThreshold, lostFrameDurationMs, falseLinkTimeCount, challengeNt1Tag,
                challengeNt0Tag);
        }

        /// <inheritdoc />
        public override byte CommandCode => 0x05;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 5;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;
    }
}
