/*
 * Sends a request that stops sleep monitoring, with no arguments, and decodes the device's
 * DevReturnCodes reply. StopSleepMonitoringAsync gets a command from CreateCommand, which refuses
 * to build one unless capability bit 17 is present. The command pairs the request bytes from
 * ToBytes with ResponseDecoder, and the injected processor executes it. ResponseDecoder forwards
 * to the static DecodeResponseFromAid, which reads a length-prefixed reply. FromBytes checks the
 * header of a request frame and splits off any trailing bytes.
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
    internal class ImuStopSleepMonitoringV1Command: IImuStopSleepMonitoringV1Command
    {
        public const int CapabilityBitIndex = 17;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 13;
        
        public ImuStopSleepMonitoringV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            this._commandProcessor = commandProcessor; 
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// Each call builds a fresh command, so an unsupported device throws synchronously here.
        /// </summary>
        public Task<DevReturnCodes> StopSleepMonitoringAsync()
        {
            var command =  CreateCommand();
            _logger?.Debug($"Executing ImuStopSleepMonitoringV1()");
            return _commandProcessor.ExecuteCommandAsync(command, default);
        }

        private DevReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);            
        }
        
        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = default)
        {
            // The reply is a data-length byte followed by at least one data byte, so fewer than 2
            // bytes throws.
            if(responseFromAid.Count < (2))
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to ImuStopSleepMonitoringV1");
            
            if (responseFromAid.Count < 2) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for ImuStopSleepMonitoringV1");
            var dataLength = responseFromAid.Array[responseFromAid.Offset + 0];
            // A zero length throws, and so does a length larger than the bytes present: [3, x]
            // fails because 3 + 1 exceeds the count of 2.
            if (dataLength < 1 || responseFromAid.Count < (dataLength +1) ) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for ImuStopSleepMonitoringV1");
            // The return code is the first data byte, right after the length byte.
            var returnCode = (DevReturnCodes) (responseFromAid.Count >=2 ?  responseFromAid.Array[responseFromAid.Offset + 1] : default);
            
            logger?.Debug($"Decoded ImuStopSleepMonitoringV1Response(returnCode: {nameof(DevReturnCodes)}.{returnCode})");
            
            // The skip point is the larger of 2 and length + 1, so any extra data bytes are
            // consumed too: [3, 0, a, b, c] skips 4 bytes and leaves [c].
            remainingBytes = responseFromAid.Count > Math.Max(2,dataLength + 1)  ? responseFromAid.Skip(Math.Max(2,dataLength + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
            
        }

        public IPiccoloCommand<DevReturnCodes> CreateCommand()
        {
            if (!IsSupported) throw  new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating ImuStopSleepMonitoringV1()");
            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>{CmdId, SubcmdId};
            // The request carries no payload, so the frame is exactly [21, 13, 0].
            byte length = 0x00;
            bytes.Add(length);
            return bytes;
        }
        
        /// <summary>
        /// There are no arguments to return, so this method only validates the header and sets
        /// remainingBytes.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] !=  CmdId) throw new PiccoloProtocolCommandException( "Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] !=  SubcmdId) throw new PiccoloProtocolCommandException( "Unexpected subcmdId value");
            var length = bytes.Array[bytes.Offset + 2];
            
            // Bytes past the 3-byte header and the declared length are returned; a frame with
            // exactly those bytes yields the shared empty array.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip( length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
