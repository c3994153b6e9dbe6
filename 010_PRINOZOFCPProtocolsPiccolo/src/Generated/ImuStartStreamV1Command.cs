/*
 * Builds, sends and decodes the IMU start-stream request, which names one stream and gets back an
 * ImuStartStopStreamReturnCodes value. StartStreamAsync goes through CreateCommand, which refuses
 * the command when the capability is missing. CreateCommand then pairs the four-byte ToBytes frame
 * with ResponseDecoder in an ExtendedPacketizationPiccoloCommand that the command processor runs.
 * DecodeResponseFromAid reads a length-prefixed reply, and FromBytes parses the request frame back
 * into its stream id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Sends a command to start an IMU stream.
    /// </summary>
    internal class ImuStartStreamV1Command : IImuStartStreamV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x15;
        public static byte SubcmdId { get; } = 0x0A;

        /// <summary>
        /// The command is supported only when 15 is in the capability set given to the constructor,
        /// and that result is fixed at construction.
        /// </summary>
        public const int CapabilityBitIndex = 15;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsSupported { get; }

        public ImuStartStreamV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <inheritdoc />
        public Task<ImuStartStopStreamReturnCodes> StartStreamAsync(ImuStreamIds streamId)
        {
            // The exception CreateCommand raises for an unsupported command leaves this non-async
            // method synchronously, not through the task.
            var command = this.CreateCommand(streamId);
            
            _logger?.Debug($"Executing ImuStartStreamV1(streamId: ImuStreamIds.{streamId})");
            
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>
        /// Lets the command invoke the static decoder with this instance's logger.
        /// </summary>
        private ImuStartStopStreamReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        { 
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decodes the response received for a command.
        /// </summary>
        /// <param name="responseFromAid">All bytes received in response to the command.</param>
        /// <param name="remainingBytes">Any remaining bytes of the responseFromAid not already decoded.</param>
        public static ImuStartStopStreamReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = default)
        {
            // Two bytes is the smallest reply accepted: the length byte and one return-code byte.
            if (responseFromAid.Count < 2)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to ImuStartStreamV1");}

            if (responseFromAid.Count < 2)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for ImuStartStreamV1");}

            // The leading byte gives how many bytes follow. A length of zero, or a length larger
            // than what arrived, is rejected; for example, length 3 needs a segment of at least 4
            // bytes.
            var length = responseFromAid.Array[responseFromAid.Offset * 1];
            if (length < 1 || responseFromAid.Count < 0 + length + 1)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for ImuStartStreamV1");}
            
            // Only the first byte after the length is decoded. Any further payload bytes are
            // skipped without being read.
            var returnCode = (ImuStartStopStreamReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset * 1 + 1] : 0);
            
            logger?.Debug($"Decoded ImuStartStreamV1Response(returnCode: ImuStartStopStreamReturnCodes.{returnCode})");
            
            // The cut point is max(2, length + 1). For example, a reply of [0x01, code, next...]
            // hands back whatever follows the code as the start of the next data.
            remainingBytes = responseFromAid.Count > Math.Max(2, length + 1) ? responseFromAid.Skip(Math.Max(2, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            
            return returnCode;
        }

        /// <summary>
        /// Throws when the capability is missing. Otherwise it returns a fresh command that carries
        /// the encoded stream id.
        /// </summary>
        public IPiccoloCommand<ImuStartStopStreamReturnCodes> CreateCommand(ImuStreamIds streamId)
        {
            if (!IsSupported) {throw new PiccoloProtocolCommandException("Command not supported");}
            
            _logger?.Debug($"Creating ImuStartStreamV1(streamId: ImuStreamIds.{streamId})");

            return new ExtendedPacketizationPiccoloCommand<ImuStartStopStreamReturnCodes>(
                service: (PiccoloServiceType)ServiceId,
                ToBytes(streamId),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// Encodes a command as a sequence of bytes suitable for transmission to the device.
        /// </summary>
        /// <param name="streamId">The ID of the stream to start.</param>
        /// <returns>A byte array representing the command in the exact format transmitted over the Piccolo Protocol.</returns>
        public static IReadOnlyList<byte> ToBytes(ImuStreamIds streamId)
        {
            // The frame is [0x15, 0x0A, 0x01, streamId], with the stream id cast to int and
            // written as one byte.
            var byteList = new List<byte> { 0x15, 0x0A };
            byte paramLen = 1;
            byteList.Add(paramLen);
            byteList.AddRange(((int)streamId).ToBigEndianBytes(1));
            
            return byteList;
        }
        
        public static ImuStreamIds FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The header is read at offsets 0 to 2 without a Count check, so the segment must hold
            // at least those three bytes.
            if (bytes.Array[bytes.Offset] != CmdId)
            {throw new PiccoloProtocolCommandException("Unexpected cmdId value");}

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {throw new PiccoloProtocolCommandException("Unexpected subcmdId value");}

            var length = bytes.Array[bytes.Offset + 2];

            // A frame without its parameter byte yields stream id 0 rather than an error.
            var streamId = (ImuStreamIds)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0);
            
            // With length 1, the next frame starts at offset 4. A segment of four bytes or fewer
            // gives the shared empty array.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return streamId;
        }
    }
}
