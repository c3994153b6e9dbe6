/*
 * Encodes and sends the V1a variant of the compressed parameter update, and parses its frames
 * back. This variant uses cmd ID 0x46 and service 0xF0, the same values as
 * ScriptUpdateCompressedParametersV1Command, so the two build identical frames.
 * UpdateCompressedParametersAsync goes through CreateCommand, which null-checks the bitstream and
 * wraps ToBytes' length-prefixed frame in a command with no response payload for the command
 * processor. FromBytes reads the prefix, copies the payload and returns the rest.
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
    internal class InternalScriptUpdateCompressedParametersV1aCommand : IInternalScriptUpdateCompressedParametersV1aCommand
    {
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;        private readonly ICategorizedLogger _logger;

        public InternalScriptUpdateCompressedParametersV1aCommand (IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// The ScriptUpdateCompressedParametersV1a command to be invoked by InternalPiccoloProtocol.
        /// </summary>
        public Task UpdateCompressedParametersAsync (IReadOnlyList<byte> paramBitstream)
        {
            // CreateCommand comes first, so a null argument fails its check before logging touches
            // it.
            var command = CreateCommand (paramBitstream);

            _logger?.Debug ($"Executing ScriptUpdateCompressedParametersV1a(paramBitstream: {paramBitstream.ToHexString ()})");

            return _commandProcessor.ExecuteCommandAsync (command);
        }

        /// <summary>
        /// Creates the CommandText ScriptUpdateCompressedParametersV1a commands.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand (IReadOnlyList<byte> paramBitstream)
        {
            paramBitstream.ThrowIfNull (nameof (paramBitstream));
            

            _logger?.Debug ($"Creating ScriptUpdateCompressedParametersV1a(paramBitstream: {paramBitstream.ToHexString ()})");

            // The programming-lock flag passed here is false.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse ((PiccoloServiceType)ServiceId,
                ToBytes (paramBitstream),
                _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the method arguments into the corresponding bytes for the command.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes (IReadOnlyList<byte> paramBitstream)
        {
            // Frame layout: cmd ID, a 2-byte big-endian length, then the bitstream bytes.
            var bytes = new List<byte> { CmdId };

            // The ushort cast keeps only the low 16 bits of the count, so a 70000-byte stream
            // carries 4464 as its length.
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
            // Segments shorter than 3 bytes give an empty payload, and a short frame gives
            // whatever payload bytes exist.
            var paramBitstream = bytes.Count < 3 ? Array.Empty<byte> () : bytes.Skip (3).Take(paramBitstreamLen).ToArray();

            // The remainder starts at offset length + 3, e.g. offset 8 for a 5-byte payload; a
            // segment that ends there or earlier returns the empty array.
            remainingBytes = bytes.Count <= (paramBitstreamLen + 3) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip ((paramBitstreamLen + 3));
           
            return paramBitstream;
        }

        /// <summary>
        /// The ScriptUpdateCompressedParametersV1a command Service ID.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        /// <summary>
        /// The ScriptUpdateCompressedParametersV1a command Cmd ID.
        /// </summary>
        public static byte CmdId { get; } = 0x46;
    }
}
