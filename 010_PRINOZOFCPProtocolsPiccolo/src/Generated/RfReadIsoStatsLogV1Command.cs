/*
 * Builds the request that reads one connection's statistics log and sends it through the shared
 * command processor. The constructor decides support once, from whether the capability set
 * contains this command's index. ReadIsoStatsLogAsync calls CreateCommand, which checks support
 * and encodes the request with ToBytes. It then hands the processor a command that carries
 * ResponseDecoder, and the processor passes the reply bytes back to that decoder. The static
 * ToBytes and FromBytes are mirror images: FromBytes parses a request that ToBytes produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfReadIsoStatsLogV1Command : IRfReadIsoStatsLogV1Command, IIsSupportedCommand
    {
        
        /// <summary>
        /// IsSupported is true only when the capability set passed to the constructor contains 39.
        /// It is computed once and never re-evaluated.
        /// </summary>
        public const int CapabilityBitIndex = 39;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        /// <summary>
        /// Passed unchanged into every command this class creates. Unlike the MAC address and reset
        /// commands, this read command sets it to true.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        public RfReadIsoStatsLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// CreateCommand runs before any task exists, so an unsupported command throws to the
        /// caller directly rather than producing a faulted task.
        /// </summary>
        public System.Threading.Tasks.Task<IRfReadIsoStatsLogV1Response> ReadIsoStatsLogAsync(byte connectionIndex)
        {
            var command = this.CreateCommand(connectionIndex);
            _logger?.Debug($"Executing RfReadIsoStatsLogV1(connectionIndex: {connectionIndex})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }
        /// <summary>
        /// Given to each command as its decoder, so the instance logger is used when the reply is
        /// parsed.
        /// </summary>
        private IRfReadIsoStatsLogV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// All parsing happens in the response constructor. Because this method is static, a
        /// captured reply can be decoded without a command instance or a logger.
        /// </summary>
        public static IRfReadIsoStatsLogV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new RfReadIsoStatsLogV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }
        public IPiccoloCommand<IRfReadIsoStatsLogV1Response> CreateCommand(byte connectionIndex)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(connectionIndex, nameof(connectionIndex), (byte)0, (byte)255);
            _logger?.Debug($"Creating RfReadIsoStatsLogV1(connectionIndex: {connectionIndex})");
            return new ExtendedPacketizationPiccoloCommand<IRfReadIsoStatsLogV1Response>((PiccoloServiceType)ServiceId, ToBytes(connectionIndex), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        /// <summary>
        /// The request is cmd 19, sub-cmd 24, a length byte of 1, then the index as one byte. For
        /// example, index 3 gives [19, 24, 1, 3].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte connectionIndex)
        {
            var byteArrayInternal = new List<byte>() { 19, 24 };
            byteArrayInternal.Add((byte)(1));
            byteArrayInternal.AddRange((connectionIndex).ToBigEndianBytes((int)1));
            return byteArrayInternal;
        }
        /// <summary>
        /// Parses a request in the ToBytes layout. For [19, 24, 1, 5, 9], the length is 1 and the
        /// index is 5, and the remainder starts at the byte 9 (offset 4).
        /// </summary>
        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value", null);
            if (bytes.Array[bytes.Offset + 1] != SubCmdId)
                throw new PiccoloProtocolCommandException($"Unexpected subCmdId value", null);
            var length = bytes.Array[bytes.Offset + 2];
            // A segment that ends before the index byte yields index 0 instead of throwing.
            var connectionIndex = bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : (byte)0;
            remainingBytes = (bytes.Count > length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return connectionIndex;
        }

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 19;

        public static byte SubCmdId { get; } = 24;
    }
}
