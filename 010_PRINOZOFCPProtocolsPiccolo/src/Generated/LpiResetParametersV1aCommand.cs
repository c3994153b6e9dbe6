/*
 * Encodes and sends a two-byte request that carries a single flags byte and expects no reply
 * payload. ResetParametersAsync goes through CreateCommand, which checks the capability flag and
 * wraps the ToBytes output in a command type with a null response, so no decoder is involved.
 * FromBytes parses such a request frame back into its flags value.
 */
#pragma warning disable 618
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
            
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiResetParametersV1aCommand : ILpiResetParametersV1aCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Index looked up in the capability set given to the constructor to fix IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 27;
        public static byte ServiceId { get; } = (byte)2;
        public static byte CmdId { get; } = 0x58;
        private readonly bool _isProgrammingLockRequired;
        private readonly FCP.Protocols.Piccolo.IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        public LpiResetParametersV1aCommand(FCP.Protocols.Piccolo.IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Flags default to 0; the task carries no result value.
        /// </summary>
        public System.Threading.Tasks.Task ResetParametersAsync(
            byte flags = default)
        {
            // Because this method is not async, an unsupported command throws here synchronously,
            // before logging or queuing.
            var command = CreateCommand(flags);
            _logger?.Debug(FormattableString.Invariant($"Executing LpiResetParametersV1a(flags: {flags})"));
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public FCP.Protocols.Piccolo.Commands.IPiccoloCommand<FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand(
            byte flags = default)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(flags, nameof(flags), byte.MinValue, byte.MaxValue);

            _logger?.Debug(FormattableString.Invariant($"Creating LpiResetParametersV1a(flags: {flags})"));
            // No decoder is passed: the command's response type is INullResponse, so reply bytes
            // are not parsed into a result object.
            return new FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse(
                    (FCP.Protocols.Piccolo.PiccoloServiceType)ServiceId,
                    ToBytes(flags),
                    _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte flags)
        {
            // Layout is [CmdId, flags]; a one-byte field gives one byte, so flags 0x03 encodes as
            // [CmdId, 0x03].
            List<byte> retVal = new List<byte> { CmdId };
            retVal.AddRange(flags.ToBigEndianBytes(1));

            return retVal;
        }

        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the id byte is checked; flags is then read at offset 1.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            byte flags = bytes.Array[bytes.Offset + 1];

            // A two-byte input yields the shared empty segment; anything longer returns the bytes
            // after offset 2.
            remainingBytes = bytes.Count > 2
                ? bytes.Skip(2)
                : PiccoloProtocolExtensions.EmptyByteArray; // Consumed all of the data

            return (
                flags
            );
        }


    } // internal class LpiResetParametersV1aCommand
}
