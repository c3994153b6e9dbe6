using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// DevGetExceptionV2 piccolo command implementation
    /// </summary>
    internal class DevGetExceptionV2Command : IDevGetExceptionV2Command, IIsSupportedCommand
    {
        /// <summary>
        /// ServiceId for the IDevGetExceptionV2Command
        /// </summary>
        public static byte ServiceId { get; } = 0x2;

        /// <summary>
        /// CmdId for the IDevGetExceptionV2Command
        /// </summary>
        public static byte CmdId { get; } = 0x7;
        
        /// <summary>
        /// Capability bit index for IDevGetExceptionV2Command
        /// </summary>
        public const int CapabilityBitIndex = 0x1e;

        /// <summary>
        /// Determines if IDevGetExceptionV2Command is supported by the target based on it's capabilities bits list
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Never assigned in the shown code, so it keeps its default of false and commands are
        /// created without requesting the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Support is fixed at construction from the capability set; a later change to that set
        /// does not alter IsSupported.
        /// </summary>
        public DevGetExceptionV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            
            // A null capability set throws here, because Contains is called on it with no null
            // check.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <inheritdoc />
        public Task<IDevGetExceptionV2BaseResponse> GetExceptionAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing DevGetExceptionV2()");
            // No cancellation token is offered to callers; the command runs with the default,
            // non-cancellable token.
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }
        
        /// <summary>
        /// Instance adapter passed to the command object so decoding uses this instance's logger.
        /// </summary>
        private IDevGetExceptionV2BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decodes the raw response from the DevGetExceptionV2 into a rich Response type
        /// </summary>
        /// <param name="responseFromAid">The raw response from the DevGetExceptionV2</param>
        /// <param name="remainingBytes">Bytes that could not be processed by this command.</param>
        /// <param name="logger">The logger to log from</param>
        public static IDevGetExceptionV2BaseResponse DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid, 
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = null)
        {
            // The out parameter is assigned before the constructor call, but the constructor then
            // overwrites it.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var returnvalue = new DevGetExceptionV2BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {returnvalue}");
            return returnvalue;
        }

        /// <inheritdoc />
        public IPiccoloCommand<IDevGetExceptionV2BaseResponse> CreateCommand()
        {
            // Checked here, and not at construction, so an instance can exist for an unsupported
            // target and fails only when a command is actually built.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug("Creating DevGetExceptionV2()");
            return new ExtendedPacketizationPiccoloCommand<IDevGetExceptionV2BaseResponse>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Converts this command into a byte array
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The payload is the single command id byte; its value matches CmdId.
            return new List<byte>
            {
                0x7,
            };
        }
        
        /// <summary>
        /// Reconstructs this command from the given bytes, outputting any left over bytes.
        /// </summary>
        /// <param name="bytes">The bytes to parse</param>
        /// <param name="remainingBytes">Any left over bytes in the byte-array that is not part of the command.</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Reads the first byte of the segment directly, so an empty segment with a non-empty
            // backing array still reads a byte without checking Count.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }


            // Everything after the command id byte is handed back as left over; a one-byte input
            // leaves nothing.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
