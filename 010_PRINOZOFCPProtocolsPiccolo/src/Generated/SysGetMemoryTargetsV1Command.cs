/*
 * Requests the list of memory targets from the device and decodes the reply as a count byte
 * followed by that many target bytes. GetMemoryTargetsAsync builds the request through
 * CreateCommand, which throws when capability 20 was absent at construction, and hands it to the
 * command processor. The processor calls ResponseDecoder, which forwards to the static
 * DecodeResponseFromAid with this instance's logger. The static ToBytes and FromBytes write and
 * check the two-byte request header.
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

    internal class SysGetMemoryTargetsV1Command : ISysGetMemoryTargetsV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2; // SysPccAidId

        public static byte CmdId { get; } = 0x10; // Get

        public static byte SubcmdId { get; } = 20; // 0x14

        public const int CapabilityBitIndex = 20; // 0x14

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public SysGetMemoryTargetsV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is decided once here, and CreateCommand later refuses to build the request
            // if bit 20 was missing.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<byte[]> GetMemoryTargetsAsync()
        {
            var command = this.CreateCommand();

            this._logger?.Debug("Executing SysGetMemoryTargetsV1()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Binds the static decoder to this instance's logger so the command can call it with the
        /// reply.
        /// </summary>
        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// Example: [0x03, 0x01, 0x02, 0x04] gives targetCount 3, targets [0x01, 0x02, 0x04] and an
        /// empty remainingBytes, while [0x02, 0x01] throws because three bytes would be needed.
        /// </summary>
        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned insufficient data in response to SysGetMemoryTargetsV1");
            }

            // targetCount
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "Data contains less than the minimum number of bytes for SysGetMemoryTargetsV1");
            }

            // A single count byte limits the reply to 255 targets.
            var targetCount = responseFromAid.Array[responseFromAid.Offset];

            // Rejects a count larger than the bytes that follow it, so the later Take never comes
            // up short.
            if (responseFromAid.Count < targetCount + 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned insufficient data for SysGetMemoryTargetsV1");
            }

            // targets
            var targets = responseFromAid.Count < 1 + targetCount ? Array.Empty<byte>() : responseFromAid.Skip(1).Take(targetCount).ToArray();

            logger?.Debug(
                $"Decoded SysGetMemoryTargetsV1Response(targets: {targets.ToHexString(" ")})");

            // decode complete, to be returned to caller

            // packet contains less than minimum decoded byte count, return empty array
            remainingBytes = responseFromAid.Count > Math.Max(1, targetCount + 1)
                ? responseFromAid.Skip(Math.Max(1, targetCount + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return targets;
        }

        public IPiccoloCommand<byte[]> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating SysGetMemoryTargetsV1()");
            // The decoder runs when the processor handles the reply, not when the command is
            // created.
            return new ExtendedPacketizationPiccoloCommand<byte[]>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // The second byte written is CapabilityBitIndex, whose value 20 equals SubcmdId, so
            // the request is [0x10, 0x14], which is what FromBytes expects.
            return new List<byte> { CmdId, CapabilityBitIndex };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Both header bytes are read without a length check, so the segment must hold at least
            // two bytes.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Only bytes after the two-byte header are handed back.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
