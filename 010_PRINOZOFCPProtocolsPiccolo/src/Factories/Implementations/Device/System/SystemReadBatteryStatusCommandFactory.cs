/*
 * Builds a command that reads the battery status and decodes a reply made of a length byte, a
 * 16-bit voltage in millivolts and a one-byte charge percentage. The length is checked twice,
 * against a minimum and against the bytes actually received. Only then are the fields read.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetBatteryStatusV1 instead.")]
    public class SystemReadBatteryStatusCommandFactory : DeviceSubCommandFactory, ISystemReadBatteryStatusCommandFactory
    {
        public override byte CommandCode => 0x18;
        public override int CapabilityBitIndex => 0x18;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<SystemBatteryStatus> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<SystemBatteryStatus>(PiccoloServiceType.Programming, GetSubCommandBytes(), false, DecodeResponse);
        }

        private SystemBatteryStatus DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var aidResponses = responseFromAid;

            // An empty reply fails at this indexer, before any of the checks below.
            var length = aidResponses[0];

            // At least 3 bytes are needed: two for the voltage and one for the percentage.
            if (length < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned an invalid length field in response to a command: " + responseFromAid.ToHexString(" "));
            }

            // For example, the reply 03 0F A0 64 has length 3, so it needs 4 bytes. The voltage is
            // read from 0F A0 and the percentage is 0x64.
            var expectedByteCount = length + 1;

            if (aidResponses.Count < expectedByteCount)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
            }

            // Bytes counted by the length beyond the third data byte are skipped and not parsed.
            remainingBytes = responseFromAid.Skip(expectedByteCount);
            var voltageInMillivolts = aidResponses.GetShort(1, true);
            var percentageCharged = aidResponses[3];

            return new SystemBatteryStatus(voltageInMillivolts, percentageCharged);
        }
    }
}
