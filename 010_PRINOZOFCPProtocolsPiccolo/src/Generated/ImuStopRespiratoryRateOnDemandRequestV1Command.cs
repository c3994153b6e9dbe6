/*
 * Builds, sends and decodes the IMU request that stops a respiratory-rate on-demand measurement.
 * Its sensor type and mode are fixed rather than passed in.
 * StopRespiratoryRateOnDemandRequestAsync calls CreateCommand, which checks the capability.
 * CreateCommand then wraps the five-byte ToBytes frame and ResponseDecoder in an
 * ExtendedPacketizationPiccoloCommand for the command processor, and the reply's first byte comes
 * back as a request id. FromBytes parses a frame back and rejects any frame whose fixed values
 * differ.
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
    /// Sends a command to stop a respiratory rate on-demand measurement.
    /// </summary>
    internal class ImuStopRespiratoryRateOnDemandRequestV1Command : IImuStopRespiratoryRateOnDemandRequestV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x15;
        public static byte SubcmdId { get; } = 0x09;

        /// <summary>
        /// These values take the place of caller arguments: ToBytes always writes them and
        /// FromBytes requires them.
        /// </summary>
        public static ImuSensorTypes SensorType { get; } = ImuSensorTypes.RespiratoryRate;
        public static ImuSensorModes SensorMode { get; } = ImuSensorModes.OnDemand;

        /// <summary>
        /// Support depends on whether 9 is in the constructor's capability set, checked once.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsSupported { get; }

        public ImuStopRespiratoryRateOnDemandRequestV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <inheritdoc />
        public Task<byte> StopRespiratoryRateOnDemandRequestAsync()
        {
            // For an unsupported command, CreateCommand throws here, directly out of this call
            // rather than through the task, because the method is not async.
            var command = this.CreateCommand();
            
            _logger?.Debug($"Executing ImuStopRespiratoryRateOnDemandRequestV1()");
            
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
            // A reply must contain at least one byte, or ArgumentOutOfRangeException is thrown.
            if (responseFromAid.Count < 1)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to ImuStopRespiratoryRateOnDemandRequestV1");}

            // The request id is the one byte of the reply.
            if (responseFromAid.Count < 1)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for ImuStopRespiratoryRateOnDemandRequestV1");}

            // Example: the reply [0x05, 0x10, 0x11] returns 0x05 and leaves [0x10, 0x11] for the
            // caller.
            var requestId = responseFromAid.Array[responseFromAid.Offset * 1];
            
            logger?.Debug($"Decoded ImuStopRespiratoryRateOnDemandRequestV1Response(requestId: {requestId})");
            
            // Everything after the request id is returned as remaining.
            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            
            return requestId;
        }

        /// <summary>
        /// Throws for a device without capability 9. Otherwise it builds a new command on each
        /// call.
        /// </summary>
        public IPiccoloCommand<byte> CreateCommand()
        {
            if (!IsSupported) {throw new PiccoloProtocolCommandException("Command not supported");}
            
            _logger?.Debug($"Creating ImuStopRespiratoryRateOnDemandRequestV1()");

            return new ExtendedPacketizationPiccoloCommand<byte>(
                service: (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// Encodes a command as a sequence of bytes suitable for transmission to the device.
        /// </summary>
        /// <returns>A byte array representing the command in the exact format transmitted over the Piccolo Protocol.</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The frame is [0x15, 0x09, 0x02, sensor type, sensor mode], with each fixed value
            // cast to int and written as one byte.
            var byteList = new List<byte> { 0x15, 0x09 };
            byte paramLen = 2;
            byteList.Add(paramLen);
            byteList.AddRange(((int)SensorType).ToBigEndianBytes(1));
            byteList.AddRange(((int)SensorMode).ToBigEndianBytes(1));
            
            return byteList;
        }
        
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Five bytes are demanded up front, so the header and both fixed parameter bytes can
            // be read without running past the segment.
            if (bytes.Count < 5)
            {throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for ImuStopRespiratoryRateOnDemandRequestV1");}

            if (bytes.Array[bytes.Offset] != CmdId)
            {throw new PiccoloProtocolCommandException("Unexpected cmdId value");}

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {throw new PiccoloProtocolCommandException("Unexpected subcmdId value");}

            var length = bytes.Array[bytes.Offset + 2];

            // Each fixed parameter is compared with a byte cast of its enum value, and any other
            // sensor type or mode is refused.
            if (bytes.Array[bytes.Offset + 3] != (byte)SensorType)
            {throw new PiccoloProtocolCommandException("Unexpected sensorType value");}

            if (bytes.Array[bytes.Offset + 4] != (byte)SensorMode)
            {throw new PiccoloProtocolCommandException("Unexpected sensorMode value");}

            // The declared length decides the split. With length 2 and seven bytes, the last two
            // bytes come back as remainingBytes.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
