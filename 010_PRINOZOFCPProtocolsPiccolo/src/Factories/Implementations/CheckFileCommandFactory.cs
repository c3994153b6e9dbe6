/*
 * Builds the 7-byte programming-service check-file command for a byte range and decodes its
 * two-byte reply into a ushort. CreateCommand validates and packs the range, logs the bytes at
 * debug level through the injected logger, and hands DecodeResponse to the command as its decoder.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CheckFileV1 instead.", false)]
    public class CheckFileCommandFactory : ICheckFileCommandFactory
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public IPiccoloCommand<ushort> CreateCommand(int byteOffset, int length)
        {
            // Both fields travel as 24-bit values, so 16777215 (0xFFFFFF) is the largest value
            // that fits; length must also be at least 1.
            byteOffset.ThrowIfOutOfBounds("byteOffset", 0, 16777215);
            length.ThrowIfOutOfBounds("length", 1, 16777215);

            // Capacity 7 is the code byte plus three length bytes plus three offset bytes. Length
            // goes before offset in the bytes even though the parameters take offset first.
            var formattedCommand = new List<byte>(7)
            {
                CommandCode
            };
            formattedCommand.AddRange(length.To24BitBigEndianInt());
            formattedCommand.AddRange(byteOffset.To24BitBigEndianInt());

            _logger.Debug(
                () => { return $"Creating check file command: {formattedCommand.ToHexString(" ")}."; });

            return new ExtendedPacketizationPiccoloCommand<ushort>(PiccoloServiceType.Programming, formattedCommand, true,
                DecodeResponse);
        }

        private ushort DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseFromAidList = responseFromAid;
            if (responseFromAidList.Count < 2)
            {
                throw new ArgumentOutOfRangeException("responseFromAid",
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // Only the first two bytes are consumed; the rest goes back to the caller as
            // remainingBytes.
            remainingBytes = responseFromAid.Skip(2);
            return (ushort) responseFromAidList.GetShort(0, true);
        }

        public byte CommandCode { get; } = 0x2F;

        public int CapabilityBitIndex { get; } = 15;
    }
}
