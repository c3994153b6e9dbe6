/*
 * Builds the capabilities query for the reboot partition enumeration and runs it through the
 * injected command processor, which returns the reported values as a set of ints. Capability bit
 * 10 is checked once in the constructor. CreateCommand throws when that bit was absent, and
 * GetPartitionCapabilitiesAsync always goes through CreateCommand. The static ToBytes and
 * FromBytes write and verify the three-byte request of command id plus a two-byte big-endian
 * enumeration id.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    internal class SysGetPartitionCapabilitiesV1Command : ISysGetPartitionCapabilitiesV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2; // SysPccAidId

        public static byte CmdId { get; } = 0x0a; // GetCapabilities

        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.RebootPartition;

        /// <summary>
        /// Capability index that gates this command; the constructor looks it up once in the
        /// supplied set.
        /// </summary>
        public const int CapabilityBitIndex = 10; // 0x0a

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public SysGetPartitionCapabilitiesV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // The support result is stored and never recomputed for this instance.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<ISet<int>> GetPartitionCapabilitiesAsync()
        {
            var command = this.CreateCommand();

            this._logger?.Debug("Executing SysGetPartitionCapabilitiesV1()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating SysGetPartitionCapabilitiesV1()");
            // This command type yields the set of ints itself, so no decoder delegate is supplied.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte> { CmdId };
            // The enumeration id takes exactly two big-endian bytes after the command id.
            bytes.AddRange(((int)EnumItemId).ToBigEndianBytes(2));
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Reads offsets 1 and 2 as one big-endian 16-bit value and compares it with the
            // enumeration id.
            if (bytes.GetUInt16(1, true) != (int)EnumItemId)
            {
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }

            // The first byte is read without a length check, so callers must pass a non-empty
            // segment. Only bytes beyond the first three are returned, and exactly three yields
            // the shared empty segment.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
