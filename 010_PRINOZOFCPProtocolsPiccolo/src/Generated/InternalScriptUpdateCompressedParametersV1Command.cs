/*
 * Sends a compressed parameter bitstream to the device as a length-prefixed frame with cmd ID 0x46
 * on service 0xF0, and decodes the same frame. UpdateCompressedParametersAsync relies on
 * CreateCommand to null-check the bitstream and to wrap the ToBytes output in a command with no
 * response payload. That command is then passed to the command processor. FromBytes splits a byte
 * segment into the payload named by the length prefix and the bytes after it.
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
    internal class InternalScriptUpdateCompressedParametersV1Command : IInternalScriptUpdateCompressedParametersV1Command
    {
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;        private readonly ICategorizedLogger _logger;

        public InternalScriptUpdateCompressedParametersV1Command (IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// The ScriptUpdateCompressedParametersV1 command to be invoked by InternalPiccoloProtocol.
        /// </summary>
        public Task UpdateCompressedParametersAsync (IReadOnlyList<byte> paramBitstream)
        {
            // Creating the command first makes the null check run before the bitstream is
            // hex-formatted for the log.
            var command = CreateCommand (paramBitstream);

            _logger?.Debug ($"Executing ScriptUpdateCompressedParametersV1(paramBitstream: {paramBitstream.ToHexString ()})");

            return _commandProcessor.ExecuteCommandAsync (command);
        }

        /// <summary>
        /// Creates the CommandText ScriptUpdateCompressedParametersV1 commands.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand (IReadOnlyList<byte> paramBitstream)
        {
            paramBitstream.ThrowIfNull (nameof (paramBitstream));
            

            _logger?.Debug ($"Creating ScriptUpdateCompressedParametersV1(paramBitstream: {paramBitstream.ToHexString ()})");

            // The lock flag passed to the command is false for this command.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse ((PiccoloServiceType)ServiceId,
                ToBytes (paramBitstream),
                _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the method arguments into the corresponding bytes for the command.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes (IReadOnlyList<byte> paramBitstream)
        {
            // Frame layout: cmd ID, a 2-byte big-endian length, then the bitstream bytes
            // unchanged.
            var bytes = new List<byte> { CmdId };

            // Counts above 65535 wrap when cast, e.g. 65537 bytes give a prefix of 1, while all
            // the bytes are still appended.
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
            // A declared length longer than the segment yields only the bytes actually present.
            var paramBitstream = bytes.Count < 3 ? Array.Empty<byte> () : bytes.Skip (3).Take(paramBitstreamLen).ToArray();

            // Example: a declared length of 2 in a 5-byte segment consumes all of it, so the empty
            // array is returned; a 6-byte segment leaves one byte from offset 5.
            remainingBytes = bytes.Count <= (paramBitstreamLen + 3) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip ((paramBitstreamLen + 3));
           
            return paramBitstream;
        }

        /// <summary>
        /// The ScriptUpdateCompressedParametersV1 command Service ID.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        /// <summary>
        /// The ScriptUpdateCompressedParametersV1 command Cmd ID.
        /// </summary>
        public static byte CmdId { get; } = 0x46;
    }
}
