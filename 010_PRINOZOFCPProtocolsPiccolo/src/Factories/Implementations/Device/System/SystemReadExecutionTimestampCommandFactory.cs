/*
 * Builds the system sub-command that reads the device's execution timestamp over the Programming
 * service, sending no payload beyond the sub-command bytes. The command carries DecodeResponse,
 * which reads the first four response bytes as an unsigned count and turns it into a TimeSpan,
 * leaving any later bytes for the caller.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetTimestampV1 instead.", false)]
    public class SystemReadExecutionTimestampCommandFactory
                                                            : DeviceSubCommandFactory,
                                                              ISystemReadExecutionTimestampCommandFactory
    {
        public override byte CommandCode { get; } = 13;

        public override int CapabilityBitIndex { get; } = 13;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<TimeSpan> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<TimeSpan>(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    false,
                    DecodeResponse);
        }

        private TimeSpan DecodeResponse(ArraySegment<byte> responseFromAid,
                                             out ArraySegment<byte> remainingBytes)
        {
            var reponseList = responseFromAid as IReadOnlyList<byte>;

            if (reponseList.Count < 4)
            {
                throw new InvalidOperationException(
                        $"Aid returned result of incorrect length: {reponseList.ToHexString(" ")}");
            }

            // Only the four bytes read below are consumed; the rest of the segment is handed back
            // for whatever parses next.
            remainingBytes = responseFromAid.Skip(4);

            // The unchecked cast reinterprets the signed value as unsigned, so counts above
            // int.MaxValue stay positive. Each unit becomes 10 ticks of 100 ns, which is one
            // microsecond: a raw 1,000,000 gives 10,000,000 ticks, or one second.
            return new TimeSpan(unchecked((uint)reponseList.GetInt(0, true)) * 10L);
        }
    }
}
