/*
 * Builds and sends UiGetAccessoryStreamingSourceTypeCapabilitiesV1, a request with no arguments
 * whose reply is a set of integers. The call goes through CreateCommand, which checks the
 * capability bit and wraps the fixed three-byte payload in a command type that decodes the reply
 * into that set. FromBytes checks a captured payload and splits off whatever follows it.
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
    /// Command implementation for command UiGetAccessoryStreamingSourceTypeCapabilitiesV1.
    /// </summary>
    internal class UiGetAccessoryStreamingSourceTypeCapabilitiesV1Command : IUiGetAccessoryStreamingSourceTypeCapabilitiesV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 10;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 10;
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.AccessoryStreamingSourceType;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public UiGetAccessoryStreamingSourceTypeCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support depends only on whether capability bit 10 was in the set at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        /// <inheritdoc/>
        public Task<ISet<int>> GetAccessoryStreamingSourceTypeCapabilitiesAsync()
        {
            // CreateCommand runs first, so an unsupported command throws before the "Executing"
            // line is logged.
            var command = CreateCommand();
            _logger?.Debug("Executing UiGetAccessoryStreamingSourceTypeCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Creates the command object for <see cref="UiGetAccessoryStreamingSourceTypeCapabilitiesV1Command"/>.
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if this command is not supported.</exception>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }
            _logger?.Debug("Creating UiGetAccessoryStreamingSourceTypeCapabilitiesV1()");
            // Decoding the reply into ISet<int> is done by the command type, so this class has no
            // decoder of its own.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// The payload is always three bytes: CmdId 10 followed by a two-byte zero.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var args = new List<byte>
            {
                CmdId
            };

            args.AddRange(0.ToBigEndianBytes(2));
            return args;
        }

        /// <summary>
        /// Unpacks a byte array to the individual value type.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            // The two bytes after CmdId must read as zero, the value ToBytes writes, or the method
            // throws.
            if (bytes.GetUInt16(1, true) != 0)
            {
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }
            // Only bytes past the fixed three-byte payload are returned as remainder; otherwise
            // the remainder is empty.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
