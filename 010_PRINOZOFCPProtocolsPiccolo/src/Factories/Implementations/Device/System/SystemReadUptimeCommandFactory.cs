/*
 * Builds the system sub-command that reads the device's uptime, with no payload. DecodeResponse
 * needs at least four response bytes and reads them through GetUInt32 as an unsigned 32-bit count
 * of milliseconds. Everything after those four bytes is left in remainingBytes.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetUpTimeV1 instead.", false)]
    public class SystemReadUptimeCommandFactory
                                                : DeviceSubCommandFactory,
                                                  ISystemReadUptimeCommandFactory
    {
        public override byte CommandCode => 27;

        public override int CapabilityBitIndex => 27;

        protected override DeviceCommandType CommandType => DeviceCommandType.System;

        public IPiccoloCommand<TimeSpan> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<TimeSpan>(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    false,
                    DecodeResponse);
        }

        private TimeSpan DecodeResponse(ArraySegment<byte> responseFromAid,
                                        out ArraySegment<byte>  remainingBytes)
        {
            var reponseList = responseFromAid as IReadOnlyList<byte>;

            // Count() is the LINQ extension and yields the segment's length. Fewer than four bytes
            // throws ArgumentOutOfRangeException.
            if (reponseList.Count() < 4)
            {
                throw new ArgumentOutOfRangeException(
                        nameof(responseFromAid),
                        $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            remainingBytes = responseFromAid.Skip(4);

            // The count is whole milliseconds: a raw 90,000 becomes 90 seconds, and the unsigned
            // range tops out near 49.7 days.
            return TimeSpan.FromMilliseconds(reponseList.GetUInt32(0, true));
        }
    }
}
