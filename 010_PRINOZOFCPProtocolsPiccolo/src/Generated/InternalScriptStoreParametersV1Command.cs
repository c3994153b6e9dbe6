/*
 * Wraps a caller-supplied parameter bitstream in a length-prefixed frame with cmd ID 0xC4 on
 * service 0xF0, sends it, and can parse such a frame back. StoreParametersAsync calls
 * CreateCommand, which rejects a null bitstream. CreateCommand then wraps the ToBytes frame in a
 * command with no response payload for the command processor. FromBytes reads the length prefix,
 * copies that many payload bytes and returns whatever follows.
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
    internal class InternalScriptStoreParametersV1Command : IInternalScriptStoreParametersV1Command
    {
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;        private readonly ICategorizedLogger _logger;

        public InternalScriptStoreParametersV1Command (IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// The ScriptStoreParametersV1 command to be invoked by InternalPiccoloProtocol.
        /// </summary>
        public Task StoreParametersAsync (IReadOnlyList<byte> paramBitstream)
        {
            // Called before logging, so a null bitstream is caught by the null check instead of
            // failing inside ToHexString.
            var command = CreateCommand (paramBitstream);

            _logger?.Debug ($"Executing ScriptStoreParametersV1(paramBitstream: {paramBitstream.ToHexString ()})");

            return _commandProcessor.ExecuteCommandAsync (command);
        }

        /// <summary>
        /// Creates the CommandText ScriptStoreParametersV1 commands.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand (IReadOnlyList<byte> paramBitstream)
        {
            paramBitstream.ThrowIfNull (nameof (paramBitstream));
            

            _logger?.Debug ($"Creating ScriptStoreParametersV1(paramBitstream: {paramBitstream.ToHexString ()})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse ((PiccoloServiceType)ServiceId,
                ToBytes (paramBitstream),
                _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the method arguments into the corresponding bytes for the command.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes (IReadOnlyList<byte> paramBitstream)
        {
            // Frame layout: cmd ID, then a 2-byte big-endian payload length, then the payload
            // bytes as given.
            var bytes = new List<byte> { CmdId };

            // The cast to ushort wraps larger counts, so a 65536-byte bitstream is prefixed with 0
            // even though all of its bytes are still appended.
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
            // Take stops at the end of the segment, so a frame cut short yields a shorter payload
            // rather than an exception.
            var paramBitstream = bytes.Count < 3 ? Array.Empty<byte> () : bytes.Skip (3).Take(paramBitstreamLen).ToArray();

            // Example: a length of 4 in a 9-byte segment puts the payload at offsets 3-6 and
            // returns the 2 bytes from offset 7; a segment of 7 or fewer bytes returns the empty
            // array.
            remainingBytes = bytes.Count <= (paramBitstreamLen + 3) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip ((paramBitstreamLen + 3));
           
            return paramBitstream;
        }

        /// <summary>
        /// The ScriptStoreParametersV1 command Service ID.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        /// <summary>
        /// The ScriptStoreParametersV1 command Cmd ID.
        /// </summary>
        public static byte CmdId { get; } = 0xC4;
    }
}
