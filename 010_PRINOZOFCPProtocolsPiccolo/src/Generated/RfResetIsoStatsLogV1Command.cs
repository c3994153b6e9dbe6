/*
 * Builds the request that resets one connection's statistics log and decodes the one-byte return
 * code that comes back. Support is decided once in the constructor from the capability set.
 * ResetIsoStatsLogAsync goes through CreateCommand, which checks support and encodes the request
 * with ToBytes. It then hands the command, with ResponseDecoder attached, to the command
 * processor. The request layout matches the statistics read command apart from the sub-command
 * byte. The reply is a length byte followed by the return code. FromBytes parses a request back
 * from bytes.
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
    internal class RfResetIsoStatsLogV1Command : IRfResetIsoStatsLogV1Command, IIsSupportedCommand
    {
        
        /// <summary>
        /// IsSupported is true only when the capability set contains 41.
        /// </summary>
        public const int CapabilityBitIndex = 41;
        /// <summary>
        /// Passed unchanged into every command this class creates. The read statistics command sets
        /// it to true, but this reset command sets it to false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        public RfResetIsoStatsLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// CreateCommand runs synchronously, so an unsupported command throws before any task is
        /// returned.
        /// </summary>
        public System.Threading.Tasks.Task<DevReturnCodes> ResetIsoStatsLogAsync(byte connectionIndex)
        {
            var command = this.CreateCommand(connectionIndex);
            _logger?.Debug($"Executing RfResetIsoStatsLogV1(connectionIndex: {connectionIndex})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }
        private DevReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// The reply starts with a length byte, and the return code is the next byte. For [1, rc],
        /// rc is returned and nothing remains.
        /// </summary>
        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to RfResetIsoStatsLogV1");
            }
            if (responseFromAid.Count < 2) {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for RfResetIsoStatsLogV1");
            }
            var length = responseFromAid.Array[responseFromAid.Offset];
            // The declared length must be at least 1 and fully present. For example, [3, rc] with
            // only 2 bytes throws, because a length of 3 needs a Count of at least 4.
            if (length < 1 || responseFromAid.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for RfResetIsoStatsLogV1");
            }
            // Any bytes counted by the length after the return code are not decoded, but they are
            // still skipped when the remainder is computed.
            DevReturnCodes returnCode = (DevReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset + 1] : 0);
            logger?.Debug($"Decoded RfResetIsoStatsLogV1Response(returnCode: DevReturnCodes.{returnCode})");
            // The remainder skips the length byte plus the declared length. For example, length 3
            // in a 6-byte buffer skips 4 bytes and leaves 2.
            remainingBytes = (responseFromAid.Count > Math.Max(2, length + 1)) ? responseFromAid.Skip(Math.Max(2, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }
        public IPiccoloCommand<DevReturnCodes> CreateCommand(byte connectionIndex)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(connectionIndex, nameof(connectionIndex), (byte)0, (byte)255);
            _logger?.Debug($"Creating RfResetIsoStatsLogV1(connectionIndex: {connectionIndex})");
            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>((PiccoloServiceType)ServiceId, ToBytes(connectionIndex), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        /// <summary>
        /// The request is cmd 19, sub-cmd 25, a length byte of 1, then the index. For example,
        /// index 0 gives [19, 25, 1, 0].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte connectionIndex)
        {
            var byteArrayInternal = new List<byte>() { 19, 25 };
            byteArrayInternal.Add((byte)(1));
            byteArrayInternal.AddRange((connectionIndex).ToBigEndianBytes((int)1));
            return byteArrayInternal;
        }
        /// <summary>
        /// Parses a request in the ToBytes layout. The remainder starts after the three header
        /// bytes plus the declared length.
        /// </summary>
        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value", null);
            if (bytes.Array[bytes.Offset + 1] != SubCmdId)
                throw new PiccoloProtocolCommandException($"Unexpected subCmdId value", null);
            var length = bytes.Array[bytes.Offset + 2];
            // A segment that ends before the index byte yields index 0.
            var connectionIndex = bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : (byte)0;
            remainingBytes = (bytes.Count > length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return connectionIndex;
        }

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 19;

        public static byte SubCmdId { get; } = 25;
    }
}
