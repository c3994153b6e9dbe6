using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands; 
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations; 


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation for Piccolo command LpiSetCookieV1
    /// This is the command implementation for V1
    /// </summary>
    internal class InternalLpiSetCookieV1Command : IInternalLpiSetCookieV1Command, IIsSupportedCommand
    {
        // Capability index of this command
        public const int CapabilityBitIndex = 14;

        /// <summary>
        /// The command id byte always leads the arguments, and parsing in FromBytes checks for it.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x4E;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsSupported { get; }

        /// <summary>
        /// Create the implementation
        /// </summary>
        /// <param name="commandProcessor">Reference to command processor</param>
        /// <param name="capabilities">Supported capabilities of target device</param>
        /// <param name="logger">Command logger, null to disable logging</param>
        public InternalLpiSetCookieV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The support flag is read once here, and CreateCommand refuses to build the command
            // when it is false.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Issue the LpiSetCookieV1 command to the target device
        /// </summary>
        /// <param name="cookie">Layout control cookie</param>
        /// <returns>A task representing the operation</returns>
        public Task SetCookieAsync(uint cookie)
        {
            var command = CreateCommand(cookie);

            _logger?.Debug($"Executing LpiSetCookieV1(cookie: {cookie})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Create the LpiSetCookieV1 command instance
        /// The underlying implementation is an extended packetized command, also it is not required to follow up with either ReadPacket or BufferResponse
        /// </summary>
        /// <param name="cookie">Layout control cookie</param>
        /// <returns>The command instance</returns>
        public IPiccoloCommand<INullResponse> CreateCommand(uint cookie)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            // The full uint range is accepted, so every cookie value passes this check.
            cookie.ThrowIfOutOfBounds(nameof(cookie), uint.MinValue, uint.MaxValue);

            _logger?.Debug($"Creating LpiSetCookieV1(cookie: {cookie})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(cookie), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Assemle the command argument bytes
        /// </summary>
        /// <param name="cookie">Layout control cookie</param>
        /// <returns>Command arguments as byte array</returns>
        public static IReadOnlyList<byte> ToBytes(uint cookie)
        {
            var result = new List<byte>();
            result.Add(CmdId);
            // Five bytes in total: the command id, then the cookie big-endian. Cookie 0x01020304
            // gives 4E 01 02 03 04.
            result.AddRange(cookie.ToBigEndianBytes(4));
            return result;
        }
        /// <summary>
        /// Parse the command argument bytes
        /// </summary>
        /// <param name="bytes">Command argument bytes to parse</param>
        /// <param name="remainingBytes">Remaining bytes which were not parsed</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the argument is array size mismatch</exception>
        /// <returns>Deserialized command arguments as a tuple</returns>
        public static uint FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the first byte is checked, so a segment shorter than five bytes fails inside
            // GetUInt32.
            if (bytes.Array[bytes.Offset] != 0x4E)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var cookie = bytes.GetUInt32(1);
            // Anything after the fixed five bytes is passed back to the caller unparsed.
            remainingBytes = bytes.Count > 5 ? bytes.Skip(5) : PiccoloProtocolExtensions.EmptyByteArray;
            return cookie;
        }
    }
}
