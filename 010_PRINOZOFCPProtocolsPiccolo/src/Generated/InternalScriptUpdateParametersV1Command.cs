/*
 * Encodes a parameter update bitstream as a length-prefixed frame with cmd ID 0x44 on service
 * 0xF0, sends it, and decodes it again. UpdateParametersAsync asks CreateCommand for the command,
 * and CreateCommand rejects a null bitstream. It then wraps the ToBytes frame in a command with no
 * response payload, which the command processor executes. FromBytes uses the length prefix to
 * split a segment into payload and trailing bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalScriptUpdateParametersV1Command : IInternalScriptUpdateParametersV1Command
    {
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;        private readonly ICategorizedLogger _logger;

        public InternalScriptUpdateParametersV1Command (IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// The ScriptUpdateParametersV1 command to be invoked by InternalPiccoloProtocol.
        /// </summary>
        public Task UpdateParametersAsync (IReadOnlyList<byte> paramBitstream)
        {
            // Building the command first means the null check runs before the bitstream is
            // hex-formatted for the log.
            var command = CreateCommand (paramBitstream);

            _logger?.Debug ($"Executing ScriptUpdateParametersV1(paramBitstream: {paramBitstream.ToHexString ()})");

            return _commandProcessor.ExecuteCommandAsync (command);
        }

        /// <summary>
        /// Creates the CommandText ScriptUpdateParametersV1 commands.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand (IReadOnlyList<byte> paramBitstream)
        {
            paramBitstream.ThrowIfNull (nameof (paramBitstream));
            

            _logger?.Debug ($"Creating ScriptUpdateParametersV1(paramBitstream: {paramBitstream.ToHexString ()})");

            // The programming-lock flag given to the command is false.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse ((PiccoloServiceType)ServiceId,
                ToBytes (paramBitstream),
                _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the method arguments into the corresponding bytes for the command.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes (IReadOnlyList<byte> paramBitstream)
        {
            // Frame layout: cmd ID, a 2-byte big-endian byte count, then the bitstream as given.
            var bytes = new List<byte> { CmdId };

            // Only the low 16 bits of the count survive the cast; a 65540-byte stream is prefixed
            // with 4 while all its bytes are sent.
            ushort paramBitstreamLength = (ushort)paramBitstream.Count; // Derived element, implemented automatically no need to set
            bytes.AddRange (paramBitstreamLength.ToBigEndianBytes (2));

            bytes.AddRange (paramBitstream);

            return bytes;
        }

        /// <summary>
        /// Parses the Piccolo command response into more accessible values.
        /// </summary>
        public static IReadOnlyList<byte> FromBytes (ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException ($"Unexpected cmdId value", null);
            }

            var paramBitstreamLen = bytes.GetUInt16 (1, true);
            // Take reads no further than the segment's end, so a truncated frame returns fewer
            // payload bytes than its prefix claims.
            var paramBitstream = bytes.Count < 3 ? Array.Empty<byte> () : bytes.Skip (3).Take(paramBitstreamLen).ToArray();

            // Example: a length of 3 in a 10-byte segment returns the payload at offsets 3-5 and
            // the 4 bytes from offset 6 as the remainder.
            remainingBytes = bytes.Count <= (paramBitstreamLen + 3) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip ((paramBitstreamLen + 3));
           
            return paramBitstream;
        }

        /// <summary>
        /// The ScriptUpdateParametersV1 command Service ID.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        /// <summary>
        /// The ScriptUpdateParametersV1 command Cmd ID.
        /// </summary>
        public static byte CmdId { get; } = 0x44;
    }
}
