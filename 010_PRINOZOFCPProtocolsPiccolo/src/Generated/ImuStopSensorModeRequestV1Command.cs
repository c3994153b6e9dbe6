/*
 * Builds, sends and decodes a request that stops one IMU sensor mode for one sensor type.
 * StopSensorModeRequestAsync gets a command from CreateCommand, which refuses to build one unless
 * the device reported capability bit 11. CreateCommand packs the arguments with ToBytes and pairs
 * them with ResponseDecoder in an extended-packetization command for service 2, and the injected
 * processor executes that command. When the reply comes back, the command passes it to
 * ResponseDecoder, which forwards to the static DecodeResponseFromAid. FromBytes reads back a
 * request frame in the layout ToBytes writes.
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
    internal class ImuStopSensorModeRequestV1Command: IImuStopSensorModeRequestV1Command
    {
        /// <summary>
        /// Bit number looked up in the capability set handed to the constructor; its presence alone
        /// decides IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 11;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// CmdId and SubcmdId open every request frame, and FromBytes rejects a frame whose first
        /// two bytes differ from them.
        /// </summary>
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 9;
        
        public ImuStopSensorModeRequestV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            this._commandProcessor = commandProcessor; 
            this._logger = logger;
            // Evaluated once here, so the property keeps this answer for the life of the instance.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// The method is not async, so an unsupported command throws from CreateCommand at call
        /// time instead of faulting the returned task.
        /// </summary>
        public Task<byte> StopSensorModeRequestAsync(ImuSensorTypes sensorType, ImuSensorModes sensorMode)
        {
            var command =  CreateCommand(sensorType,sensorMode);
            _logger?.Debug($"Executing ImuStopSensorModeRequestV1(sensorType: {nameof(ImuSensorTypes)}.{sensorType}, sensorMode: {nameof(ImuSensorModes)}.{sensorMode})");
            return _commandProcessor.ExecuteCommandAsync(command, default);
        }

        /// <summary>
        /// Instance adapter with the decoder delegate's shape, so the decoder logs through this
        /// instance's logger.
        /// </summary>
        private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);            
        }
        
        public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = default)
        {
            // The reply must hold at least the single return-code byte; an empty segment throws.
            if(responseFromAid.Count < (1))
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to ImuStopSensorModeRequestV1");
            
            if (responseFromAid.Count < 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for ImuStopSensorModeRequestV1");
            // The segment offset is added because the reply may sit inside a larger buffer.
            var returnCode = responseFromAid.Array[responseFromAid.Offset + 0];
            
            logger?.Debug($"Decoded ImuStopSensorModeRequestV1Response(requestId: {returnCode})");
            
            // Bytes after the first are handed back for further parsing: a 3-byte reply gives the
            // return code from byte 0 and a 2-byte remainder, while a 1-byte reply gives the
            // shared empty array.
            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip( 1) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
            
        }

        public IPiccoloCommand<byte> CreateCommand(ImuSensorTypes sensorType, ImuSensorModes sensorMode)
        {
            if (!IsSupported) throw  new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating ImuStopSensorModeRequestV1(sensorType: {nameof(ImuSensorTypes)}.{sensorType}, sensorMode: {nameof(ImuSensorModes)}.{sensorMode})");
            return new ExtendedPacketizationPiccoloCommand<byte>((PiccoloServiceType) ServiceId, ToBytes(sensorType ,sensorMode), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        public static IReadOnlyList<byte> ToBytes(ImuSensorTypes sensorType, ImuSensorModes sensorMode)
        {
            // Frame layout is CmdId, SubcmdId, payload length 2, sensor type byte, sensor mode
            // byte; type 1 with mode 3 gives [21, 9, 2, 1, 3].
            var bytes = new List<byte>{CmdId, SubcmdId};
            byte length = 0x02;
            bytes.Add(length); bytes.AddRange(((int) sensorType).ToBigEndianBytes(1)); bytes.AddRange(((int) sensorMode).ToBigEndianBytes(1));
            return bytes;
        }
        
        /// <summary>
        /// The first tuple item is filled from the length byte at index 2.
        /// </summary>
        public static (byte requestId, ImuSensorTypes sensorType, ImuSensorModes sensorMode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] !=  CmdId) throw new PiccoloProtocolCommandException( "Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] !=  SubcmdId) throw new PiccoloProtocolCommandException( "Unexpected subcmdId value");
            var length = bytes.Array[bytes.Offset + 2];
            // A frame too short to hold the argument yields the enum's default value instead of
            // throwing.
            var sensorType= (ImuSensorTypes) (bytes.Count >=4 ?  bytes.Array[bytes.Offset + 3] : default);
            var sensorMode= (ImuSensorModes) (bytes.Count >=5 ?  bytes.Array[bytes.Offset + 4] : default);
            
            // The remainder starts after the 3 header bytes plus the declared length; with length
            // 2 and a 7-byte frame, the last 2 bytes are returned.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip( length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, sensorType, sensorMode);
        }
    }
}
