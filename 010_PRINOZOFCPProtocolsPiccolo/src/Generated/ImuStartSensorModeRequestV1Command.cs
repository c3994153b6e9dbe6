/*
 * Builds, sends and decodes the IMU start-sensor-mode request, which carries a sensor type and a
 * sensor mode and gets back a one-byte request id. StartSensorModeRequestAsync goes through
 * CreateCommand, which checks support and packs the ToBytes frame and ResponseDecoder into an
 * ExtendedPacketizationPiccoloCommand. The command processor runs that command and passes the
 * reply to DecodeResponseFromAid. FromBytes reads the same frame back, so ToBytes and FromBytes
 * must agree on the layout.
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
    /// Sends a command to start an IMU sensor in a particular mode.
    /// </summary>
    internal class ImuStartSensorModeRequestV1Command : IImuStartSensorModeRequestV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// ServiceId selects the service the packet goes to. CmdId and SubcmdId are the first two
        /// frame bytes: ToBytes writes them as literals and FromBytes checks them, so a change to
        /// one needs the matching change to the literals.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x15;
        public static byte SubcmdId { get; } = 0x08;

        /// <summary>
        /// The command counts as supported only when this index is in the capability set handed to
        /// the constructor.
        /// </summary>
        public const int CapabilityBitIndex = 10;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsSupported { get; }

        public ImuStartSensorModeRequestV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Read once at construction, so later changes to the set do not change IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <inheritdoc />
        public Task<byte> StartSensorModeRequestAsync(ImuSensorTypes sensorType, ImuSensorModes sensorMode)
        {
            // This method is not async, so the PiccoloProtocolCommandException that CreateCommand
            // raises for an unsupported command comes from the call itself, not through the
            // returned task.
            var command = this.CreateCommand(sensorType, sensorMode);
            
            _logger?.Debug($"Executing ImuStartSensorModeRequestV1(sensorType: ImuSensorTypes.{sensorType}, sensorMode: ImuSensorModes.{sensorMode})");
            
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>
        /// Binds the static decoder to this instance's logger so it can serve as the command's
        /// response callback.
        /// </summary>
        private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        { 
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decodes the response received for a command.
        /// </summary>
        /// <param name="responseFromAid">All bytes received in response to the command.</param>
        /// <param name="remainingBytes">Any remaining bytes of the responseFromAid not already decoded.</param>
        public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = default)
        {
            // An empty reply is rejected with ArgumentOutOfRangeException, because the request id
            // needs one byte.
            if (responseFromAid.Count < 1)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to ImuStartSensorModeRequestV1");}

            if (responseFromAid.Count < 1)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for ImuStartSensorModeRequestV1");}

            // The request id is the first byte of the segment, since Offset * 1 is just Offset.
            var requestId = responseFromAid.Array[responseFromAid.Offset * 1];
            
            logger?.Debug($"Decoded ImuStartSensorModeRequestV1Response(requestId: {requestId})");
            
            // Example: the reply [0x07, 0xAA] returns 0x07 and leaves [0xAA] as remainingBytes. A
            // one-byte reply leaves the shared empty array.
            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            
            return requestId;
        }

        /// <summary>
        /// Throws before building anything when the capability is missing, so callers can check
        /// IsSupported first to avoid the exception.
        /// </summary>
        public IPiccoloCommand<byte> CreateCommand(ImuSensorTypes sensorType, ImuSensorModes sensorMode)
        {
            if (!IsSupported) {throw new PiccoloProtocolCommandException("Command not supported");}
            
            _logger?.Debug($"Creating ImuStartSensorModeRequestV1(sensorType: ImuSensorTypes.{sensorType}, sensorMode: ImuSensorModes.{sensorMode})");

            return new ExtendedPacketizationPiccoloCommand<byte>(
                service: (PiccoloServiceType)ServiceId,
                ToBytes(sensorType, sensorMode),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// Encodes a command as a sequence of bytes suitable for transmission to the device.
        /// </summary>
        /// <param name="sensorType">The type of sensor being set, as defined by the IMU.</param>
        /// <param name="sensorMode">The requested power mode for the sensor, as defined by the IMU.</param>
        /// <returns>A byte array representing the command in the exact format transmitted over the Piccolo Protocol.</returns>
        public static IReadOnlyList<byte> ToBytes(ImuSensorTypes sensorType, ImuSensorModes sensorMode)
        {
            // The frame is cmd id, sub-cmd id, parameter length, then the parameters. Here the
            // length is 2, for one sensor-type byte and one sensor-mode byte, giving five bytes in
            // all: [0x15, 0x08, 0x02, type, mode].
            var byteList = new List<byte> { 0x15, 0x08 };
            byte paramLen = 2;
            byteList.Add(paramLen);
            // Each enum is cast to int and written as exactly one byte by ToBigEndianBytes(1).
            byteList.AddRange(((int)sensorType).ToBigEndianBytes(1));
            byteList.AddRange(((int)sensorMode).ToBigEndianBytes(1));
            
            return byteList;
        }
        
        public static (byte length, ImuSensorTypes sensorType, ImuSensorModes sensorMode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The header is read at offsets 0 to 2 without a Count check, so the segment must hold
            // at least those three bytes.
            if (bytes.Array[bytes.Offset] != CmdId)
            {throw new PiccoloProtocolCommandException("Unexpected cmdId value");}

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {throw new PiccoloProtocolCommandException("Unexpected subcmdId value");}

            var length = bytes.Array[bytes.Offset + 2];

            // A missing parameter byte decodes as enum value 0 instead of failing.
            var sensorType = (ImuSensorTypes)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0);
            
            var sensorMode = (ImuSensorModes)(bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : 0);
            
            // The declared length, not the bytes actually read, decides where the next frame
            // starts. With length 2, everything from offset 5 onward is returned as
            // remainingBytes.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, sensorType, sensorMode);
        }
    }
}
