/*
 * Builds an echo command that sends bytes to the device and reads the same number of bytes back.
 * The length prefix is held in a local that the local DecodeResponse function captures. That lets
 * the parser know how many bytes to take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.EchoV1 instead.")]
    public class SystemEchoCommandFactory : DeviceSubCommandFactory, ISystemEchoCommandFactory
    {
        public override byte CommandCode => 0x17;
        public override int CapabilityBitIndex => 0x17;
        protected override DeviceCommandType CommandType => DeviceCommandType.System;

        public IPiccoloCommand<byte[]> CreateCommand(IEnumerable<byte> data)
        {
            // The input is materialised once so that it can be counted.
            var dataBytes = data.ToList();

            // The count is capped at 65535 so that it fits the two-byte prefix.
            dataBytes.Count.ThrowIfOutOfBounds(nameof(data), ushort.MinValue, ushort.MaxValue);

            var length = (ushort)dataBytes.Count;

            // The prefix is the high byte first, e.g. three bytes give 00 03.
            var fullPacket = new List<byte> { length.HighByte(), length.LowByte() };
            fullPacket.AddRange(data);

            return new ExtendedPacketizationPiccoloCommand<byte[]>(PiccoloServiceType.Programming,GetSubCommandBytes(fullPacket), false, DecodeResponse);

            // The reply must hold at least as many bytes as were sent. For example, after sending
            // 3 bytes, a 5-byte reply returns its first 3 and leaves 2 as remaining.
            byte[] DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                if (responseFromAid.Count < length)
                {
                    throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
                }

                remainingBytes = responseFromAid.Skip(length);

                return responseFromAid.Take(length).ToArray();
            }
        }
    }
}
