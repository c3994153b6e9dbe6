/*
 * Sends a stop-stream request for one stream id on service 2 and decodes the single return code in
 * the device reply. StopStreamAsync builds the command through CreateCommand, which checks
 * capability bit 20 and attaches ResponseDecoder so the processor can turn reply bytes into an
 * IssStartStopStreamReturnCodes value. The request payload is command 17, subcommand 19, a length
 * byte of 1 and the one-byte stream id, and FromBytes reads that layout back.
 * DecodeResponseFromAid is static, so a reply can also be parsed without an instance, with
 * optional logging.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CS1591
#pragma warning disable CS1572
#pragma warning disable CS1573

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AudStopStreamV1Command : IAudStopStreamV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 17;
        public static byte SubcmdId { get; } = 19;
        public const int CapabilityBitIndex = 20;
        public bool IsSupported { get; }

        /// <summary>
        /// This flag is passed to the command as false, unlike the parameterless stop commands,
        /// which pass true.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AudStopStreamV1Command(
                IPiccoloCommandProcessor commandProcessor,
                ISet<int> capabilities,
                ICategorizedLogger logger )
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is keyed to capability bit 20, while the subcommand byte sent is 19, so the
            // two numbers are not interchangeable in this class.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task< IssStartStopStreamReturnCodes > StopStreamAsync( AudStreamIds streamId )
        {
            var command = CreateCommand( streamId );
            _logger?.Debug($"Executing AudStopStreamV1(streamId: AudStreamIds.{streamId})");
            return _commandProcessor.ExecuteCommandAsync<IssStartStopStreamReturnCodes>( command );
        }

        /// <summary>
        /// This instance wrapper lets the decoder delegate carry this command's logger into the
        /// static decode.
        /// </summary>
        private IssStartStopStreamReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IssStartStopStreamReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 2) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to AudStopStreamV1");
            if (responseFromAid.Count < 2) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for AudStopStreamV1");
            // The first reply byte counts the code elements that follow. It must be at least 1,
            // and the reply must hold that many bytes after it.
            var numCodeElements = responseFromAid.Array[responseFromAid.Offset];
            if (numCodeElements < 1 || responseFromAid.Count < numCodeElements + 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for AudStopStreamV1");
            // Only the first code element is taken as the return code.
            var returnCode = responseFromAid.Count >= 2 ? (IssStartStopStreamReturnCodes) responseFromAid.Array[responseFromAid.Offset + 1] : 0;
            logger?.Debug($"Decoded AudStopStreamV1Response(returnCode: IssStartStopStreamReturnCodes.{returnCode})");
            // The decode skips the count byte plus its elements, but never fewer than two bytes.
            // Example: reply 1, 0, 7 gives count 1, return code 0 and one remaining byte, 7.
            remainingBytes = responseFromAid.Count > Math.Max(2, numCodeElements + 1) ? responseFromAid.Skip(Math.Max(2, numCodeElements + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }

        public IPiccoloCommand<IssStartStopStreamReturnCodes> CreateCommand( AudStreamIds streamId )
        {
            if ( IsSupported == false ) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating AudStopStreamV1(streamId: AudStreamIds.{streamId})");
            return new ExtendedPacketizationPiccoloCommand<IssStartStopStreamReturnCodes>( (PiccoloServiceType) ServiceId,
                                                                                           ToBytes( streamId ),
                                                                                           _isProgrammingLockRequired,
                                                                                           ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(AudStreamIds streamId)
        {
            var bytes = new List<byte>()
            {
                CmdId/* CmdId */,
                (byte)SubcmdId,
            };
            // The length byte counts only the parameter bytes after it, here one for the stream id
            // written as a single big-endian byte. For example, stream id 3 gives 17, 19, 1, 3.
            var len = sizeof(byte);
            bytes.Add((byte)len);
            bytes.AddRange(((int)streamId).ToBigEndianBytes(sizeof(byte))); // AudStreamIds
            return bytes;
        }

        public static AudStreamIds FromBytes( ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes )
        {
            if ( bytes.Array[bytes.Offset] != CmdId )
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if ( bytes.Array[bytes.Offset + 1] != SubcmdId )
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var paramPlSizeLen = bytes.Array[ bytes.Offset + 2 ];
            // A segment of fewer than four bytes yields stream id 0. Remaining bytes start after
            // the three header bytes plus the declared length.
            var strmId = bytes.Count >= 4 ? bytes.Array[ bytes.Offset + 3 ] : 0;
            remainingBytes = bytes.Count > paramPlSizeLen + 3 ? bytes.Skip( paramPlSizeLen + 3 ) : PiccoloProtocolExtensions.EmptyByteArray;
            return (AudStreamIds) strmId;
        }

    }
}
