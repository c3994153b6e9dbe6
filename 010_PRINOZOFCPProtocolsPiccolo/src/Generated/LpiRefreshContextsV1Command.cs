/*
 * Builds, sends and parses a refresh-contexts request whose context ids are single bytes.
 * CreateCommand checks the capability flag and null input, then wraps the bytes from ToBytes in a
 * command with no response payload; the async methods log and hand that command to the processor.
 * FromBytes reverses ToBytes for a received buffer.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;

    internal class LpiRefreshContextsV1Command : ILpiRefreshContextsV1Command
    {
#pragma warning disable S1118
        public const int CapabilityBitIndex = 10;
#pragma warning restore S1118

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        public static byte ServiceId => 2;
        public static byte CmdId => 74;

        public bool IsSupported { get; }

        public LpiRefreshContextsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // IsSupported is true only when the capability set given here contains
            // CapabilityBitIndex, and it is fixed from then on.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task RefreshAllContextsAsync()
        {
            // All contexts are requested with an empty id list, so the count byte is 0.
            return RefreshContextsAsync(Array.Empty<byte>());
        }

        public IPiccoloCommand<INullResponse> CreateRefreshAllContextsCommand()
        {
            return CreateCommand(Array.Empty<byte>());
        }

        public Task RefreshContextsAsync(IReadOnlyList<byte> contextIndex)
        {
            var command = CreateCommand(contextIndex);
            _logger?.Debug($"Executing LpiRefreshContextsV1(contextIndex: {contextIndex.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<byte> contextIndex)
        {
            // Checked before the null check, so an unsupported command throws
            // PiccoloProtocolCommandException even for null input.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            contextIndex.ThrowIfNull(nameof(contextIndex));

            _logger?.Debug($"Creating LpiRefreshContextsV1(contextIndex: {contextIndex.ToHexString(" ")})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextIndex), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Layout is [CmdId, count, ids...]; the service id is not part of it but is passed to the
        /// command separately. Example: ids {5, 7} give {CmdId, 2, 5, 7}.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> contextIndex)
        {
            var result = new List<byte>
                         {
                             CmdId
                         };

            // The count is cast to byte, so a list of more than 255 ids wraps the count modulo 256
            // while all ids are still appended.
            var contextIndexCount = (byte) (contextIndex.Count);
            result.Add(contextIndexCount);
            result.AddRange(contextIndex);

            return result;
        }

        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var contextIndexCount = (bytes.Array[bytes.Offset + 1]);
            // Ids are copied only when the segment holds at least 2 + count bytes; otherwise the
            // empty array fails the length check below whenever count is above 0.
            var contextIndexRange = (bytes.Count >= 2 + contextIndexCount) ? bytes.Skip(2).Take(contextIndexCount).ToArray() : Array.Empty<byte>();

            if (contextIndexRange.Length < contextIndexCount)
            {
                throw new ArgumentOutOfRangeException("contextIndex", FormattableString.Invariant($"Bytes count is less than expected array length count."));
            }

            // Bytes past the ids are handed back as a further segment. Example: {CmdId, 2, 5, 7,
            // 9} returns {5, 7} with 9 remaining, and an exact fit returns the shared empty array.
            remainingBytes = bytes.Count > 2 + contextIndexCount
                                 ? bytes.Skip(2 + contextIndexCount)
                                 : PiccoloProtocolExtensions.EmptyByteArray;

            return contextIndexRange;
        }
    }
}
