/*
 * Builds the system sub-command that reads the device's status flags, with no payload of its own.
 * DecodeResponse reads a length byte and checks that the declared payload of at least one byte is
 * actually present. It then casts the first payload byte to SystemStatusFlags.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetStatusV1 instead.", false)]
    public class SystemReadStatusCommandFactory
                                                : DeviceSubCommandFactory,
                                                  ISystemReadStatusCommandFactory
    {
        public override byte CommandCode { get; } = 2;

        public override int CapabilityBitIndex { get; } = 2;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<SystemStatusFlags> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<SystemStatusFlags>(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    true,
                    DecodeResponse);
        }

        private SystemStatusFlags DecodeResponse(ArraySegment<byte> responseFromAid,
                                                 out ArraySegment<byte>   remainingBytes)
        {
            var reponseList = responseFromAid as IReadOnlyList<byte>;
            // Byte 0 declares the payload length and is checked before byte 1 is read. An empty
            // segment already throws at this index.
            var payloadLength = reponseList[0];

            if (payloadLength < 1)
            {
                throw new ArgumentOutOfRangeException(
                        nameof(responseFromAid),
                        $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            // The total includes the length byte: response 01 05 gives a total of 2 and a flags
            // value of 5.
            var totalBytesReturned = payloadLength + 1;

            if (reponseList.Count < totalBytesReturned)
            {
                throw new ArgumentOutOfRangeException(
                        nameof(responseFromAid),
                        $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            // Consumes the full declared payload, including any bytes after the flag byte that are
            // never read.
            remainingBytes = responseFromAid.Skip(totalBytesReturned);

            // Only one byte is cast, so only flag values in the low eight bits can come back.
            return (SystemStatusFlags) reponseList[1];
        }
    }
}
