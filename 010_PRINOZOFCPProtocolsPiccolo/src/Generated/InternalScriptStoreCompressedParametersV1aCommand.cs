/*
 * Sends and decodes ScriptStoreCompressedParametersV1a, with the same service 240, command 198 and
 * length-prefixed layout as ScriptStoreCompressedParametersV1. StoreCompressedParametersAsync
 * passes the bitstream through CreateCommand for a null check, hex logging and wrapping before the
 * injected processor runs it. FromBytes reads the two-byte length, slices that many bytes and
 * returns the rest, so a segment from either class decodes here.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalScriptStoreCompressedParametersV1aCommand : IInternalScriptStoreCompressedParametersV1aCommand
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public InternalScriptStoreCompressedParametersV1aCommand(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;
        }

        public Task StoreCompressedParametersAsync(IReadOnlyList<byte> paramBitstream)
        {
            var protocolCommand = CreateCommand(paramBitstream);

            // CreateCommand has already thrown on a null bitstream, so this ToHexString call only
            // sees a list.
            _logger?.Debug($"Executing ScriptStoreCompressedParametersV1a(paramBitstream: {paramBitstream.ToHexString(" ")})");

            return _commandProcessor.ExecuteCommandAsync(protocolCommand, CancellationToken.None);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<byte> paramBitstream)
        {
            paramBitstream.ThrowIfNull(nameof(paramBitstream));

            _logger?.Debug($"Creating ScriptStoreCompressedParametersV1a(paramBitstream: {paramBitstream.ToHexString(" ")})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(paramBitstream), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Layout: CmdId, two-byte length, then the raw bitstream. An empty list gives 0xC6 00 00.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> paramBitstream)
        {
            var buffer = new List<byte>
            {
                CmdId
            };

            // The prefix counts the bytes actually appended, since it is read from the same list.
            ushort count = (ushort)paramBitstream.Count;

            buffer.AddRange(count.ToBigEndianBytes(2));

            buffer.AddRange(paramBitstream);

            return buffer;
        }

        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            ushort count = bytes.GetUInt16(1);

            // Segments under three bytes give an empty result. Take stops early on short data
            // rather than throwing, so the result can be shorter than count.
            byte[] paramBitstream = bytes.Count < 3 ? Array.Empty<byte>() : bytes.Skip(3).Take(count).ToArray();

            // Example: count 2 in a 5-byte segment consumes everything and yields the shared empty
            // array; a 7-byte segment would return 2 bytes.
            remainingBytes = bytes.Count > count + 3 ? bytes.Skip(count + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return paramBitstream;
        }

        public static byte ServiceId { get; } = 240;

        public static byte CmdId { get; } = 198;
    }
}
