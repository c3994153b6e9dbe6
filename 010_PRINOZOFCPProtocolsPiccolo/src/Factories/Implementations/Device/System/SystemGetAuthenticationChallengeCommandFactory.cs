/*
 * Builds a command that requests an authentication challenge and decodes a reply made of a length
 * byte followed by 16 challenge bytes. Any reply with a length field other than 16, or too few
 * bytes for it, throws. The bytes after the challenge are handed back as remaining.
 */
using System;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    public class SystemGetAuthenticationChallengeCommandFactory : DeviceSubCommandFactory, ISystemGetAuthenticationChallengeCommandFactory
    {
        public override byte CommandCode => 0x1D;
        /// <summary>
        /// This index comes from AddressRange.GetBitCount rather than matching the command code.
        /// </summary>
        public override int CapabilityBitIndex => AddressRange.GetBitCount(3, 5);
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<byte[]> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<byte[]>(PiccoloServiceType.Programming, GetSubCommandBytes(), true, DecodeResponse);
        }

        private byte[] DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var aidResponses = responseFromAid;

            // An empty reply fails at this indexer, before any of the checks below.
            var length = aidResponses[0];

            // Only an exact length of 16 is accepted.
            if (length != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned an invalid length field in response to a command: " + responseFromAid.ToHexString(" "));
            }

            // One length byte plus 16 data bytes makes 17.
            var expectedByteCount = length + 1;

            if (aidResponses.Count < expectedByteCount)
            {
                var exceptionMessage = "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" ");

                throw new ArgumentOutOfRangeException(nameof(responseFromAid), exceptionMessage);
            }

            remainingBytes = responseFromAid.Skip(expectedByteCount);
            // Bytes 1 through 16 are returned, and the length byte is dropped.
            return aidResponses.Skip(1).Take(16).ToArray();
        }
    }
}
