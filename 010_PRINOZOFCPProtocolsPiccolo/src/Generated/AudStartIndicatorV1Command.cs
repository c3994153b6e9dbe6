/*
 * Builds, sends and parses a command in the audio service that carries a single count byte. The
 * constructor decides support once from the capability set. StartIndicatorAsync gets the command
 * from CreateCommand and hands it to the command processor. CreateCommand refuses when the command
 * is unsupported, checks the count and wraps the ToBytes payload in a command with no response
 * body that needs the programming lock. FromBytes reads the same layout back and returns the bytes
 * that follow the packet.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AudStartIndicatorV1Command : IAudStartIndicatorV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 10;
        public static byte ServiceId => 0x02;
        public static byte CmdId => 0x11;
        public static byte SubcmdId => 0x0A;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired = true;
        public AudStartIndicatorV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed here and never rechecked; a later capability change needs a new
            // instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public System.Threading.Tasks.Task StartIndicatorAsync(byte count)
        {
            var command = CreateCommand(count);
            _logger?.Debug($"Executing AudStartIndicatorV1(count: {count})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand(byte count)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            // For a byte argument, the bounds 0 and 255 span the whole type.
            count.ThrowIfOutOfBounds(nameof(count), 0, 255);
            _logger?.Debug($"Creating AudStartIndicatorV1(count: {count})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType) ServiceId,
                ToBytes(count),
                _isProgrammingLockRequired);
        }
        public static IReadOnlyList<byte> ToBytes(byte count)
        {
            // Layout is cmdId, subcmdId, payload length, then payload. The literals match CmdId
            // and SubcmdId, so changing one means changing the other. Example: count 3 gives 0x11
            // 0x0A 0x01 0x03.
            var r = new List<byte> { 0x11, 0x0A };
            byte packetLength = 1;
            r.Add(packetLength);
            r.AddRange(count.ToBigEndianBytes(1));
            return r;
        }
        public static byte FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // The caller must supply at least three bytes. Indexes are taken in the underlying
            // array relative to Offset.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes.Array[bytes.Offset + 2];
            // A segment that ends after the header decodes as count 0 rather than failing.
            var count = (byte) (bytes.Count < 4 ? 0 : bytes.Array[bytes.Offset + 3]);
            // Skips the three header bytes plus the declared length. A 6-byte segment with length
            // 1 leaves its last 2 bytes; otherwise the shared empty segment is returned.
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return count;
        }
    }
}
