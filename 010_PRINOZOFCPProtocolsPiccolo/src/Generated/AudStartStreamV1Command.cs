/*
 * Builds and sends a command in the audio service that names one stream and expects a return code
 * back. CreateCommand passes ResponseDecoder to the typed command, so the device reply goes
 * through DecodeResponseFromAid with this instance's logger. That decoder checks the reply's
 * length byte, reads the return code and hands back any extra bytes. Unlike the other audio
 * commands here, the programming lock flag is false. FromBytes parses the outgoing packet layout
 * that ToBytes writes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AudStartStreamV1Command : IAudStartStreamV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 19;
        public static byte ServiceId => 0x02;
        public static byte CmdId => 0x11;
        public static byte SubcmdId => 0x12;
        /// <summary>
        /// False here, so the command is built without the programming lock, unlike the indicator,
        /// real-time and tone commands in this group.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        public AudStartStreamV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public System.Threading.Tasks.Task<IssStartStopStreamReturnCodes> StartStreamAsync(AudStreamIds streamId)
        {
            var command = CreateCommand(streamId);
            _logger?.Debug($"Executing AudStartStreamV1(streamId: AudStreamIds.{streamId})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        /// <summary>
        /// Instance method matching the decoder shape the command expects, so it can pass this
        /// instance's logger into the static decoder.
        /// </summary>
        private IssStartStopStreamReturnCodes ResponseDecoder(
                    ArraySegment<byte> responseFromAid,
                    out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        public static IssStartStopStreamReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The reply starts with a packet length byte followed by the return code, so anything
            // shorter than two bytes is rejected.
            if (responseFromAid.Count < 2) { throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to AudStartStreamV1"); }
            if (responseFromAid.Count < 2) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for AudStartStreamV1");
            var packetLength = responseFromAid.Array[responseFromAid.Offset];
            // The length must be at least 1 and the segment must hold that many bytes after the
            // length byte. For example, [0x01, 0x00] passes but [0x03, 0x00] throws.
            if (packetLength < 1 || (responseFromAid.Count < (packetLength + 1))) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for AudStartStreamV1");
            // The return code is the byte right after the length byte. The enum cast accepts
            // values the enum does not define.
            var returnCode = (IssStartStopStreamReturnCodes) (responseFromAid.Count < 2 ? 0 : responseFromAid.Array[responseFromAid.Offset + 1]);
            logger?.Debug($"Decoded AudStartStreamV1Response(returnCode: IssStartStopStreamReturnCodes.{returnCode})");
            // Consumes max(2, packetLength + 1) bytes. Length 1 consumes 2 and length 4 consumes
            // 5; anything beyond that is handed back as remaining.
            remainingBytes = responseFromAid.Count > Math.Max(2, packetLength + 1) ? responseFromAid.Skip(Math.Max(2, packetLength + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }
        public IPiccoloCommand<IssStartStopStreamReturnCodes> CreateCommand(AudStreamIds streamId)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating AudStartStreamV1(streamId: AudStreamIds.{streamId})");
            return new ExtendedPacketizationPiccoloCommand<IssStartStopStreamReturnCodes>(
                (PiccoloServiceType) ServiceId,
                ToBytes(streamId),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }
        public static IReadOnlyList<byte> ToBytes(AudStreamIds streamId)
        {
            var r = new List<byte> { 0x11, 0x12 };
            byte packetLength = 1;
            r.Add(packetLength);
            // The enum value is written as a single byte, so the packet is always four bytes long.
            r.AddRange(((int) streamId).ToBigEndianBytes(1));
            return r;
        }
        public static AudStreamIds FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes.Array[bytes.Offset + 2];
            // A segment without a payload byte decodes as stream id 0.
            var streamId = (AudStreamIds) (bytes.Count < 4 ? 0 : bytes.Array[bytes.Offset + 3]);
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return streamId;
        }
    }
}
