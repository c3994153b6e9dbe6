/*
 * Builds the system sub-command that reads the device's two programming-mode timeouts, sent with
 * no payload beyond the sub-command bytes. DecodeResponse expects a length byte followed by a
 * payload of at least two bytes. It reads one byte for each timeout as whole seconds and returns
 * them as a pair of TimeSpans.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetProgrammingModeTimeoutV1 instead.", false)]
    public class SystemReadProgrammingModeTimeoutCommandFactory
                                                                : DeviceSubCommandFactory,
                                                                  ISystemReadProgrammingModeTimeoutCommandFactory
    {
        public override byte CommandCode { get; } = 9;

        public override int CapabilityBitIndex { get; } = 9;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<(TimeSpan Idle, TimeSpan Locked)> CreateCommand()
        {
            // The tuple element names here differ from the interface's (Idle, Locked), but tuple
            // conversion is positional and both are the same runtime type. The first element
            // therefore reaches Idle and the second reaches Locked.
            return new ExtendedPacketizationPiccoloCommand<(TimeSpan ackTimeout, TimeSpan commandTimeout)>(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    false,
                    DecodeResponse);
        }

        private (TimeSpan ackTimeout, TimeSpan commandTimeout) DecodeResponse(ArraySegment<byte> responseFromAid,
                                                                               out ArraySegment<byte>   remainingBytes)
        {
            var reponseList = responseFromAid as IReadOnlyList<byte>;
            // Byte 0 is the payload length. An empty segment makes this indexer throw before any
            // check runs.
            var payloadLength = reponseList[0];

            // Both timeout bytes must be present, so a declared length below 2 is rejected.
            if (payloadLength < 2)
            {
                throw new ArgumentOutOfRangeException(
                        nameof(responseFromAid),
                        $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            // The total counts the length byte itself. For example, response 02 0A 1E gives
            // payload 2, total 3, and timeouts of 10 s and 30 s.
            var totalBytesReturned = payloadLength + 1;

            if (reponseList.Count < totalBytesReturned)
            {
                throw new ArgumentOutOfRangeException(
                        nameof(responseFromAid),
                        $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            // Skips the whole declared payload, so any bytes beyond the two read here are consumed
            // rather than passed on.
            remainingBytes = responseFromAid.Skip(totalBytesReturned);

            var ackTimeoutInSeconds = reponseList[1];
            var commandTimeoutInSeconds = reponseList[2];

            return (TimeSpan.FromSeconds(ackTimeoutInSeconds), TimeSpan.FromSeconds(commandTimeoutInSeconds));
        }
    }
}
