/*
 * Builds, sends and decodes version 2 of the get-context request, whose context index is a 16-bit
 * value. GetContextAsync gets the command from CreateCommand and hands it to the command
 * processor, which decodes the reply through ResponseDecoder. CreateCommand throws unless the
 * capability set given to the constructor held bit 28. ToBytes writes the command id followed by
 * the index in two bytes, and FromBytes reads that three-byte request back.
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
    internal class LpiGetContextV2Command : ILpiGetContextV2Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 28;

        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x59;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Fixed once at construction from the capability set; later changes to that set have no
        /// effect.
        /// </summary>
        public bool IsSupported { get; }

        public LpiGetContextV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<byte[]> GetContextAsync(ushort contextIndex)
        {
            var command = CreateCommand(contextIndex);
            _logger?.Debug($"Executing LpiGetContextV2(contextIndex: {contextIndex})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Copies the whole reply into a new array; the reply has no header or length field, so
            // all of it is context data.
            byte[] contextData = responseFromAid.Skip(0).ToArray();
            logger?.Debug($"Decoded LpiGetContextV2Response(contextData: {contextData.ToHexString(" ")})");
            // An empty remainder reports the reply as fully consumed.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            return contextData;
        }

        public IPiccoloCommand<byte[]> CreateCommand(ushort contextIndex)
        {
            if (!(IsSupported))
                throw new PiccoloProtocolCommandException("Command not supported");

            contextIndex.ThrowIfOutOfBounds(nameof(contextIndex), (ushort) 0x0000, (ushort) 0xffff);
            _logger?.Debug($"Creating LpiGetContextV2(contextIndex: {contextIndex})");
            // The request goes out on service 0x02 with extended packetization, and
            // ResponseDecoder is bound so this instance's logger records the decoded reply.
            return new ExtendedPacketizationPiccoloCommand<byte[]>((PiccoloServiceType) ServiceId, ToBytes(contextIndex), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(ushort contextIndex)
        {
            var bytes = new List<byte> { 0x59 };
            // The index is written most significant byte first; for example, 0x0102 gives 59 01
            // 02.
            bytes.AddRange(contextIndex.ToBigEndianBytes(2));
            return bytes;
        }

        public static ushort FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        
            // Reads back the two index bytes that follow the command id, the counterpart of
            // ToBytes.
            var contextIndex = bytes.GetUInt16(1, true);
        
            // The remainder starts after the three request bytes; with exactly three it is empty.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
            return contextIndex;       
        }
    }
}
