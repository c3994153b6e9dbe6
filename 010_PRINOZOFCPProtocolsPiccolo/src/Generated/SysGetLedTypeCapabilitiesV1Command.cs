/*
 * Builds the capabilities query for the LED type enumeration and passes it to the injected command
 * processor, which returns the reported values as a set of ints. The constructor decides support
 * once from the device capability set. GetLedTypeCapabilitiesAsync goes through CreateCommand,
 * which throws when the command is unsupported, so the same check also guards execution. The
 * static ToBytes and FromBytes pair write and verify the three-byte request: the command id, then
 * the enumeration id as two big-endian bytes.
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

    internal class SysGetLedTypeCapabilitiesV1Command : ISysGetLedTypeCapabilitiesV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2; // SysPccAidId

        public static byte CmdId { get; } = 0x0a; // GetCapabilities

        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.LedType;

        /// <summary>
        /// Position in the device capability set that must be present for this command to be built;
        /// the constructor reads it once.
        /// </summary>
        public const int CapabilityBitIndex = 36; // 0x24

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public SysGetLedTypeCapabilitiesV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is fixed at construction, so a later change to the capabilities set has no
            // effect on this instance.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<ISet<int>> GetLedTypeCapabilitiesAsync()
        {
            var command = this.CreateCommand();

            this._logger?.Debug("Executing SysGetLedTypeCapabilitiesV1()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating SysGetLedTypeCapabilitiesV1()");
            // No decoder is passed here; this command type produces the set-of-ints result itself.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte> { CmdId };
            // The enumeration id is written as exactly two big-endian bytes, giving the request
            // [0x0a, high byte, low byte].
            bytes.AddRange(((int)EnumItemId).ToBigEndianBytes(2));
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // The second and third bytes are read as one big-endian 16-bit value and compared with
            // the enumeration id.
            if (bytes.GetUInt16(1, true) != (int)EnumItemId)
            {
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }

            // Bytes after the three request bytes go back to the caller, and exactly three bytes
            // yields the shared empty segment. The first byte is read before any length check, so
            // callers must pass a non-empty segment.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
