/*
 * Builds a Programming-service command that reads the device's system control flags. The reply is
 * a length byte, then at least two bytes that are decoded as a 16-bit flag set. Any further bytes
 * counted by the length are skipped and not parsed.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetControlFlagsV1a instead.")]
    public class SystemGetControlFlagsCommandFactory : DeviceSubCommandFactory, ISystemGetControlFlagsCommandFactory
    {
        public override byte CommandCode => 0x03;
        public override int CapabilityBitIndex => 0x03;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<SystemControlFlags> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<SystemControlFlags>(PiccoloServiceType.Programming, GetSubCommandBytes(), true, DecodeResponse);
        }

        private SystemControlFlags DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var aidResponses = responseFromAid;

            var length = aidResponses[0];

            // A length below 2 cannot hold the 16-bit flags, so it throws.
            if (length < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned an invalid length field in response to a command: " + responseFromAid.ToHexString(" "));
            }

            // For example, a reply of 02 00 05 needs 3 bytes. The flags are read from 00 05, and
            // the remaining bytes start after byte 3.
            var expectedByteCount = length + 1;

            if (aidResponses.Count < expectedByteCount)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
            }

            remainingBytes = responseFromAid.Skip(expectedByteCount);
            // The bytes at offsets 1 and 2 are cast straight to the enum, so unknown bits are kept
            // as they are.
            return (SystemControlFlags)aidResponses.GetUInt16(1, true);
        }
    }
}
