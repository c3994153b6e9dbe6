/*
 * Builds, sends and decodes version 1 of the get-context request, which asks for the context at a
 * one-byte index. GetContextAsync gets the command from CreateCommand and passes it to the command
 * processor, which decodes the reply through ResponseDecoder. CreateCommand throws unless the
 * capability set given to the constructor held bit 9. ToBytes lays out the request as the command
 * id followed by the index, and FromBytes reads such a request back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiGetContextV1Command : ILpiGetContextV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 9;

        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x49;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Fixed once at construction from the capability set; later changes to that set have no
        /// effect.
        /// </summary>
        public bool IsSupported { get; }

        public LpiGetContextV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<byte[]> GetContextAsync(byte contextIndex)
        {
            var command = CreateCommand(contextIndex);
            _logger?.Debug($"Executing LpiGetContextV1(contextIndex: {contextIndex})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Copies the whole reply into a new array: every byte counts as context data, with no
            // length field or header.
            byte[] contextData = responseFromAid.Skip(0).ToArray();
            logger?.Debug($"Decoded LpiGetContextV1Response(contextData: {contextData.ToHexString(" ")})");
            // An empty remainder reports the reply as fully consumed.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            return contextData;
        }

        public IPiccoloCommand<byte[]> CreateCommand(byte contextIndex)
        {
            if (!(IsSupported))
                throw new PiccoloProtocolCommandException("Command not supported");

            contextIndex.ThrowIfOutOfBounds(nameof(contextIndex), (byte) 0x00, (byte) 0xff);
            _logger?.Debug($"Creating LpiGetContextV1(contextIndex: {contextIndex})");
            // The request goes out on service 0x02 with extended packetization. ResponseDecoder is
            // bound as the decoder, so the reply is logged through this instance's logger.
            return new ExtendedPacketizationPiccoloCommand<byte[]>((PiccoloServiceType) ServiceId, ToBytes(contextIndex), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(byte contextIndex)
        {
            // Two bytes in all; for example, index 5 gives 49 05.
            var bytes = new List<byte> { 0x49 };
            bytes.AddRange(contextIndex.ToBigEndianBytes(1));
            return bytes;
        }

        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        
            var contextIndex = bytes.Array[bytes.Offset + 1];
        
            // Bytes after the two request bytes are returned as the remainder; with exactly two
            // bytes the remainder is empty.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
            return contextIndex;       
        }
    }
}
