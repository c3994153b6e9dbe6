/*
 * Builds the request that reads the equalizer middle control state and decodes the reply into a
 * UiGetEqualizerMiddleControlStateV1Response. It matches the bass command but uses the fixed
 * object id 13 in place of 12, with the same CmdId, SubcmdId, ServiceId and capability index 9.
 * GetEqualizerMiddleControlStateAsync gets a command from CreateCommand and passes it to the
 * command processor. The processor calls ResponseDecoder with the reply, which forwards to the
 * static DecodeResponseFromAid.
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

    internal class UiGetEqualizerMiddleControlStateV1Command : IUiGetEqualizerMiddleControlStateV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.EqualizerMiddleControl;

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Fixed in the constructor by whether the capability set contains index 9; CreateCommand
        /// throws PiccoloProtocolCommandException when it is false.
        /// </summary>
        public bool IsSupported { get; }

        public UiGetEqualizerMiddleControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IUiGetEqualizerMiddleControlStateV1Response> GetEqualizerMiddleControlStateAsync()
        {
            var command = this.CreateCommand();
            this._logger?.Debug($"Executing UiGetEqualizerMiddleControlStateV1()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        private IUiGetEqualizerMiddleControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);

        /// <summary>
        /// The response type's constructor does the parsing and moves remainingBytes past the
        /// reply; the logger is optional and only records the decoded value.
        /// </summary>
        public static IUiGetEqualizerMiddleControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var decodedResponse = new UiGetEqualizerMiddleControlStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {decodedResponse}");
            return decodedResponse;
        }

        public IPiccoloCommand<IUiGetEqualizerMiddleControlStateV1Response> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug($"Creating UiGetEqualizerMiddleControlStateV1()");

            // The lock flag is always false for this read, and ResponseDecoder is bound to this
            // instance so that decoding uses its logger.
            return new ExtendedPacketizationPiccoloCommand<IUiGetEqualizerMiddleControlStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            var result = new List<byte>
            {
                CmdId,
                SubcmdId,
            };
            // The request is CmdId, SubcmdId, then 13 as a two-byte object id, four bytes in
            // total.
            result.AddRange(13.ToBigEndianBytes(2));
            return result;
        }
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Bytes 2 and 3 must decode to 13; a request for another object is rejected with
            // PiccoloProtocolCommandException.
            if (bytes.GetUInt16(2, true) != 13)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : EmptyByteArray;
        }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 18;
        public static byte SubcmdId { get; } = 9;
    }
}
