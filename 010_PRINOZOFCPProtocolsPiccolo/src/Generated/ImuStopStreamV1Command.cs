/*
 * Sends a request that stops one IMU data stream and decodes an ImuStartStopStreamReturnCodes
 * reply. StopStreamAsync gets a command from CreateCommand, which refuses to build one unless
 * capability bit 14 is present. CreateCommand packs the stream id with ToBytes and attaches
 * ResponseDecoder, and the injected processor executes the command. The reply reaches the static
 * DecodeResponseFromAid, which checks a length prefix before reading the return code. FromBytes
 * parses a request frame back into the stream id.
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
    internal class ImuStopStreamV1Command: IImuStopStreamV1Command
    {
        /// <summary>
        /// Capability bit that must be present in the device's set for CreateCommand to succeed.
        /// </summary>
        public const int CapabilityBitIndex = 14;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 11;
        
        public ImuStopStreamV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            this._commandProcessor = commandProcessor; 
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// Each call builds a new command, so a missing capability throws here and not inside the
        /// returned task.
        /// </summary>
        public Task<ImuStartStopStreamReturnCodes> StopStreamAsync(ImuStreamIds streamId)
        {
            var command =  CreateCommand(streamId);
            _logger?.Debug($"Executing ImuStopStreamV1(streamId: {nameof(ImuStreamIds)}.{streamId})");
            return _commandProcessor.ExecuteCommandAsync(command, default);
        }

        /// <summary>
        /// Adapter with the delegate shape the command expects, binding in this instance's logger.
        /// </summary>
        private ImuStartStopStreamReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);            
        }
        
        public static ImuStartStopStreamReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = default)
        {
            // The shortest valid reply is a length byte plus one return-code byte.
            if(responseFromAid.Count < (2))
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to ImuStopStreamV1");
            
            if (responseFromAid.Count < 2) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for ImuStopStreamV1");
            // The leading byte counts the data bytes that follow it.
            var dataLength = responseFromAid.Array[responseFromAid.Offset + 0];
            // Rejects a zero length and a length the reply cannot hold; [2, x] throws because 2 +
            // 1 exceeds the count of 2.
            if (dataLength < 1 || responseFromAid.Count < (dataLength +1) ) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for ImuStopStreamV1");
            // Count is already known to be at least 2, so byte 1 is always read here.
            var returnCode = (ImuStartStopStreamReturnCodes) (responseFromAid.Count >=2 ?  responseFromAid.Array[responseFromAid.Offset + 1] : default);
            
            logger?.Debug($"Decoded ImuStopStreamV1Response(returnCode: {nameof(ImuStartStopStreamReturnCodes)}.{returnCode})");
            
            // Skips past the whole declared data block but never fewer than 2 bytes: [1, 0, 9]
            // skips 2 bytes and leaves [9].
            remainingBytes = responseFromAid.Count > Math.Max(2,dataLength + 1)  ? responseFromAid.Skip(Math.Max(2,dataLength + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
            
        }

        public IPiccoloCommand<ImuStartStopStreamReturnCodes> CreateCommand(ImuStreamIds streamId)
        {
            if (!IsSupported) throw  new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating ImuStopStreamV1(streamId: {nameof(ImuStreamIds)}.{streamId})");
            return new ExtendedPacketizationPiccoloCommand<ImuStartStopStreamReturnCodes>((PiccoloServiceType) ServiceId, ToBytes(streamId), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        public static IReadOnlyList<byte> ToBytes(ImuStreamIds streamId)
        {
            // Frame is CmdId, SubcmdId, length 1, then the stream id; stream id 4 gives [21, 11,
            // 1, 4].
            var bytes = new List<byte>{CmdId, SubcmdId};
            byte length = 0x01;
            // ToBigEndianBytes(1) writes the enum value into a single byte.
            bytes.Add(length); bytes.AddRange(((int) streamId).ToBigEndianBytes(1));
            return bytes;
        }
        
        public static ImuStreamIds FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] !=  CmdId) throw new PiccoloProtocolCommandException( "Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] !=  SubcmdId) throw new PiccoloProtocolCommandException( "Unexpected subcmdId value");
            var length = bytes.Array[bytes.Offset + 2];
            // A frame with no argument byte yields the default stream id instead of throwing.
            var streamId= (ImuStreamIds) (bytes.Count >=4 ?  bytes.Array[bytes.Offset + 3] : default);
            
            // The remainder starts after the 3 header bytes plus the declared length.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip( length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (streamId);
        }
    }
}
