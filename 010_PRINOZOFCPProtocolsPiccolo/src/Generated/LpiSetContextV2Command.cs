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
    /// Implementation for Piccolo command SetContextV2
    /// This is the command implementation for V2
    /// </summary>
    internal class LpiSetContextV2Command : ILpiSetContextV2Command, IIsSupportedCommand
    {
        // Capability index of this command
        public const int CapabilityBitIndex = 29;

        /// <summary>
        /// The service id byte is passed to the command as the service type, and the command id
        /// byte opens the argument bytes built by ToBytes.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x5A;

        /// <summary>
        /// This field is never assigned, so commands are always created with false for the
        /// programming lock flag.
        /// </summary>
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
        public LpiSetContextV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed when the object is built, so a capability set that changes later
            // has no effect on this instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Issue the SetContextV2 command to the target device
        /// V2 of this command used extended packetization and can thus read and write buffers of arbitrary length
        /// </summary>
        /// <param name="contextIndex">Set this parameter to the context index to be set</param>
        /// <param name="contextData">Set this parameter to the new MAX_XFER-limited context data, V2 command is only capable to set the the first MAX_XFER bytes stored into the context</param>
        /// <returns>A task representing the operation</returns>
        public Task SetContextAsync(ushort contextIndex, IReadOnlyList<byte> contextData)
        {
            // The command is built before logging, so an unsupported command or invalid argument
            // throws before anything is logged or sent.
            var command = CreateCommand(contextIndex, contextData);

            _logger?.Debug($"Executing LpiSetContextV2(contextIndex: {contextIndex}, contextData: {contextData.ToHexString(" ")})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Create the SetContextV2 command instance
        /// The underlying implementation is an extended packetized command, also it is not required to follow up with either ReadPacket or BufferResponse
        /// </summary>
        /// <param name="contextIndex">Set this parameter to the context index to be set</param>
        /// <param name="contextData">Set this parameter to the new MAX_XFER-limited context data, V2 command is only capable to set the the first MAX_XFER bytes stored into the context</param>
        /// <returns>The command instance</returns>
        public IPiccoloCommand<INullResponse> CreateCommand(ushort contextIndex, IReadOnlyList<byte> contextData)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            // The bounds span the whole ushort range, so this check cannot fail for any value.
            contextIndex.ThrowIfOutOfBounds(nameof(contextIndex), ushort.MinValue, ushort.MaxValue);
            contextData.ThrowIfNull(nameof(contextData));
            // An empty buffer is rejected, and the message's upper limit of -1 means no upper
            // length limit is checked here.
            if (contextData.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(contextData), FormattableString.Invariant($"Invalid data length of '{contextData.Count}'. The buffer should have at least 1 byte(s) and at most -1 byte(s)."));

            _logger?.Debug($"Creating LpiSetContextV2(contextIndex: {contextIndex}, contextData: {contextData.ToHexString(" ")})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextIndex, contextData), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Assemle the command argument bytes
        /// </summary>
        /// <param name="contextIndex">Set this parameter to the context index to be set</param>
        /// <param name="contextData">Context data bytes to write</param>
        /// <returns>Command arguments as byte array</returns>
        public static IReadOnlyList<byte> ToBytes(ushort contextIndex, IReadOnlyList<byte> contextData)
        {
            var result = new List<byte>();
            result.Add(CmdId);
            // Layout: the command id, a two-byte big-endian index, then the raw data. For index
            // 0x0102 and data AA, the bytes are 5A 01 02 AA.
            result.AddRange(contextIndex.ToBigEndianBytes(2));
            // ToBytes is public and static, so it repeats the non-empty check for callers that
            // skip CreateCommand.
            if (contextData.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(contextData), FormattableString.Invariant($"Invalid data length of '{contextData.Count}'. The buffer should have at least 1 byte(s) and at most -1 byte(s)."));

            result.AddRange(contextData);
            return result;
        }
        /// <summary>
        /// Parse the command argument bytes
        /// </summary>
        /// <param name="bytes">Command argument bytes to parse</param>
        /// <param name="remainingBytes">Remaining bytes which were not parsed</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the argument is array size mismatch</exception>
        /// <returns>Deserialized command arguments as a tuple</returns>
        public static (ushort contextIndex, IReadOnlyList<byte> contextData) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the first byte is checked before reading, so a segment shorter than three bytes
            // fails with an index exception, not a protocol exception.
            if (bytes.Array[bytes.Offset] != 0x5A)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var contextIndex = bytes.GetUInt16(1);
            // All bytes after the index are taken as data, since the data length is not sent.
            var contextData = bytes.Skip(3).ToArray();
            // Because the data consumes everything after the index, the remaining bytes always
            // come back empty.
            remainingBytes = bytes.Count > 3 + contextData.Length ? bytes.Skip(3 + contextData.Length) : PiccoloProtocolExtensions.EmptyByteArray;
            return (contextIndex, contextData);
        }
    }
}
