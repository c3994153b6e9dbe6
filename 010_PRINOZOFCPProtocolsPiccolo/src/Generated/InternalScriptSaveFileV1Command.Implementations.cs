/*
 * Builds, sends and parses a five-byte request on service 0xF0 made of command byte 0x02, a flags
 * byte and a three-byte filespec. SaveFileAsync gets a checked command from CreateCommand and
 * passes it to the injected processor. ToBytes and FromBytes are static inverses over the same
 * layout, and FromBytes also returns any bytes past the fifth.
 */
using PRINOZO.Common.Logging;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalScriptSaveFileV1Command :
        IInternalScriptSaveFileV1Command
    {
        public InternalScriptSaveFileV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        public Task SaveFileAsync(byte flags, uint filespec)
        {
            var command = CreateCommand(flags, filespec);
            _logger?.Debug($"Executing ScriptSaveFileV1(flags: {flags}, filespec: {filespec})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(byte flags, uint filespec)
        {
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(flags, nameof(flags), min: 0, max: 255);
            // The upper bound 16777215 is the largest value three bytes can hold, matching the
            // width ToBytes writes. A value of 16777216 or more throws here instead of being cut
            // short.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(filespec, nameof(filespec), min: 0, max: 16777215);
            _logger?.Debug($"Creating ScriptSaveFileV1(flags: {flags}, filespec: {filespec})");
            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(flags, filespec), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte flags, uint filespec)
        {
            var bytes = new List<byte>() { 0x02 }; // CmdId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(flags, 1)); // flags
            bytes.AddRange(filespec.ToBigEndianBytes(3)); // filespec
            return bytes;
        }

        public static (byte flags, uint filespec) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            var flags = (byte)bytes.Array[bytes.Offset + 1];
            // Reads the three filespec bytes at offsets 2 to 4 back into a uint, so decoded values
            // stay within the 24-bit range CreateCommand enforces.
            var filespec = bytes.GetUInt24(2);
            // Five bytes are consumed. Any surplus, such as a following command in the same
            // buffer, is returned; otherwise the shared empty array is.
            remainingBytes = bytes.Count > (5) ? bytes.Skip<byte>((5)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (flags, filespec);
        }

        public static byte ServiceId { get; } = 0xF0;
        public static byte CmdId { get; } = 0x02;

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
    }
}
