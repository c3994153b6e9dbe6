/*
 * Builds, sends and decodes the IMU start-sleep-monitoring request, which has no parameters and
 * gets back a DevReturnCodes value. StartSleepMonitoringAsync calls CreateCommand, which checks
 * the capability. CreateCommand then wraps the three-byte ToBytes frame and ResponseDecoder in an
 * ExtendedPacketizationPiccoloCommand that the command processor executes. The reply is a length
 * byte followed by the return code. FromBytes parses the request header back and finds where any
 * following frame begins.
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
    /// Sends a command to start sleep monitoring.
    /// </summary>
    internal class ImuStartSleepMonitoringV1Command : IImuStartSleepMonitoringV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x15;
        public static byte SubcmdId { get; } = 0x0C;

        /// <summary>
        /// Capability index 16 in the set given to the constructor turns this command on, and the
        /// check happens once.
        /// </summary>
        public const int CapabilityBitIndex = 16;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsSupported { get; }

        public ImuStartSleepMonitoringV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <inheritdoc />
        public Task<DevReturnCodes> StartSleepMonitoringAsync()
        {
            // An unsupported command throws from this call directly, because the method returns
            // the processor's task without being async.
            var command = this.CreateCommand();
            
            _logger?.Debug($"Executing ImuStartSleepMonitoringV1()");
            
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>
        /// Lets the command call the static decoder with this instance's logger.
        /// </summary>
        private DevReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        { 
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decodes the response received for a command.
        /// </summary>
        /// <param name="responseFromAid">All bytes received in response to the command.</param>
        /// <param name="remainingBytes">Any remaining bytes of the responseFromAid not already decoded.</param>
        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = default)
        {
            // At least two bytes are required: a length byte and a return-code byte.
            if (responseFromAid.Count < 2)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to ImuStartSleepMonitoringV1");}

            if (responseFromAid.Count < 2)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for ImuStartSleepMonitoringV1");}

            // The first byte counts the bytes that follow it. It must be at least 1, and the
            // segment must hold all of them; for example, a length of 3 needs at least 4 bytes.
            var length = responseFromAid.Array[responseFromAid.Offset * 1];
            if (length < 1 || responseFromAid.Count < 0 + length + 1)
            {throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for ImuStartSleepMonitoringV1");}
            
            // The return code is the byte right after the length byte. The Count test always
            // passes here, because the two-byte minimum was checked above.
            var returnCode = (DevReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset * 1 + 1] : 0);
            
            logger?.Debug($"Decoded ImuStartSleepMonitoringV1Response(returnCode: DevReturnCodes.{returnCode})");
            
            // Skips the whole declared payload, and always at least two bytes. Example: [0x01,
            // code] leaves nothing. [0x03, code, a, b, c] passes the check since 5 >= 4, skips 4
            // bytes and leaves [c].
            remainingBytes = responseFromAid.Count > Math.Max(2, length + 1) ? responseFromAid.Skip(Math.Max(2, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            
            return returnCode;
        }

        /// <summary>
        /// Throws for a device without the capability. Otherwise it builds a new command on each
        /// call.
        /// </summary>
        public IPiccoloCommand<DevReturnCodes> CreateCommand()
        {
            if (!IsSupported) {throw new PiccoloProtocolCommandException("Command not supported");}
            
            _logger?.Debug($"Creating ImuStartSleepMonitoringV1()");

            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>(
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
            // Only the header goes out: [0x15, 0x0C, 0x00], with a parameter length of zero.
            var byteList = new List<byte> { 0x15, 0x0C };
            byte paramLen = 0;
            byteList.Add(paramLen);
            
            return byteList;
        }
        
        /// <summary>
        /// Checks the two header bytes and uses the length byte only to find where the next frame
        /// begins. With length 0, anything after the third byte is returned as the remainder.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {throw new PiccoloProtocolCommandException("Unexpected cmdId value");}

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {throw new PiccoloProtocolCommandException("Unexpected subcmdId value");}

            var length = bytes.Array[bytes.Offset + 2];

            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
