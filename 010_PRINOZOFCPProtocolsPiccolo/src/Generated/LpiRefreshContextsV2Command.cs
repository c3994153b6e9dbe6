/*
 * Builds, sends and parses the refresh-contexts request in its two-byte-id form. CreateCommand
 * checks the capability flag and null input, then wraps ToBytes output in a command with no
 * response payload; RefreshContextsAsync logs and passes it to the processor, and FromBytes reads
 * a received buffer back into ids.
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

    internal class LpiRefreshContextsV2Command : ILpiRefreshContextsV2Command
    {
#pragma warning disable S1118
        public const int CapabilityBitIndex = 30;
#pragma warning restore S1118

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        public static byte ServiceId => 2;
        public static byte CmdId => 91;

        public bool IsSupported { get; }

        public LpiRefreshContextsV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is read from a different capability index than the byte-id variant, so the
            // two versions are enabled independently.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task RefreshAllContextsAsync()
        {
            // All contexts are requested with an empty id list, so the count byte is 0.
            return RefreshContextsAsync(Array.Empty<ushort>());
        }

        public IPiccoloCommand<INullResponse> CreateRefreshAllContextsCommand()
        {
            return CreateCommand(Array.Empty<ushort>());
        }

        public Task RefreshContextsAsync(IReadOnlyList<ushort> contextIndex)
        {
            var command = CreateCommand(contextIndex);
            _logger?.Debug($@"Executing LpiRefreshContextsV2(contextIndex: {contextIndex})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<ushort> contextIndex)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            contextIndex.ThrowIfNull(nameof(contextIndex));

            _logger?.Debug($@"Creating LpiRefreshContextsV2(contextIndex: {contextIndex})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextIndex), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Layout is [CmdId, count, two bytes per id]. Example: ids {1, 258} produce CmdId, 2, then
        /// four id bytes from ToBigEndianBytes(2).
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<ushort> contextIndex)
        {
            var result = new List<byte>
                         {
                             CmdId
                         };

            // The count holds the number of ids, not bytes, and is cast to byte, so more than 255
            // ids wraps it modulo 256.
            var contextIndexCount = (byte) (contextIndex.Count);
            result.Add(contextIndexCount);
            
            var valueBytes = new List<byte>();
            foreach (var contextIndexItem in contextIndex)
            {
                valueBytes.AddRange(contextIndexItem.ToBigEndianBytes(2));
            }
            result.AddRange(valueBytes);

            return result;
        }

        public static IReadOnlyList<ushort> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The command id is read at the segment's own offset, so a segment inside a larger
            // array is handled.
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var contextIndexCount = (bytes.Array[bytes.Offset + 1]);

            var returnList = new List<ushort>();
            // Reads count two-byte values starting at offset 2 through GetUInt16. Example: count 3
            // reads offsets 2, 4 and 6.
            for (int i = 0; i < contextIndexCount * 2; i += 2)
            {
                returnList.Add(bytes.GetUInt16(i + 2));
            }

            var contextIndexRange = (returnList.ToArray());
            // The rest of the buffer starts after 2 + 2 × count bytes; if nothing follows, the
            // shared empty array is returned.
            remainingBytes = bytes.Count > 2 + contextIndexRange.Length * 2
                                 ? bytes.Skip(2 + contextIndexRange.Length * 2)
                                 : PiccoloProtocolExtensions.EmptyByteArray;

            return contextIndexRange;
        }
    }
}
