/*
 * Builds the request that reads the state of one UI control object and returns that state as a raw
 * byte array rather than a typed response. GetControlStateAsync passes the object id to
 * CreateCommand. CreateCommand refuses unsupported devices and wraps the request bytes from
 * ToBytes with ServiceId, the lock flag and ResponseDecoder, and the command processor then
 * executes the command. The reply is one length byte followed by that many state bytes;
 * DecodeResponseFromAid copies them out and reports any bytes after them as the remainder.
 * FromBytes parses a request back into its object id.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using static PiccoloProtocolExtensions;

    internal class UiGetControlStateV1Command : IUiGetControlStateV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The equalizer state commands check the same index 9, so one capability enables them
        /// along with this command.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public UiGetControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<byte[]> GetControlStateAsync(UiControlObjectIds objectId)
        {
            var command = this.CreateCommand(objectId);
            this._logger?.Debug($"Executing UiGetControlStateV1(objectId: UiControlObjectIds.{objectId})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);

        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to UiGetControlStateV1");
            }
            
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for UiGetControlStateV1");
            }

            // The first byte counts the state bytes; a lone [0] is accepted and yields an empty
            // state.
            var length = responseFromAid.Array[responseFromAid.Offset];

            if (responseFromAid.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for UiGetControlStateV1");
            }

            // Copies the length bytes that follow the length byte: [3, 0x0A, 0x0B, 0x0C, 0xFF]
            // gives a state of [0x0A, 0x0B, 0x0C].
            var state = responseFromAid.Count < 1 + length ? new byte[0] : responseFromAid.Skip(1).Take(length).ToArray();


            logger?.Debug($"Decoded UiGetControlStateV1Response(state: {state.ToHexString(" ")})");
            // In the same example the remainder is [0xFF]; when the reply ends with the state,
            // EmptyByteArray is returned.
            remainingBytes = responseFromAid.Count > Math.Max(1, length + 1) ? responseFromAid.Skip(Math.Max(1, length + 1)) : EmptyByteArray;

            return state;
        }

        public IPiccoloCommand<byte[]> CreateCommand(UiControlObjectIds objectId)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug($"Creating UiGetControlStateV1(objectId: UiControlObjectIds.{objectId})");

            return new ExtendedPacketizationPiccoloCommand<byte[]>((PiccoloServiceType)ServiceId, ToBytes(objectId), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(UiControlObjectIds objectId)
        {
            var result = new List<byte>
            {
                CmdId,
                SubcmdId,
            };
            // The enum value is added as two bytes after CmdId and SubcmdId, giving a four-byte
            // request.
            result.AddRange(((int)objectId).ToBigEndianBytes(2));
            return result;
        }
        public static UiControlObjectIds FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Bytes 2 and 3 hold the object id that ToBytes wrote; after reading it, the parser
            // skips the four request bytes.
            var severity = bytes.GetUInt16(2, true);
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : EmptyByteArray;
            return (UiControlObjectIds)severity;
        }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 18;
        public static byte SubcmdId { get; } = 9;
    }
}
