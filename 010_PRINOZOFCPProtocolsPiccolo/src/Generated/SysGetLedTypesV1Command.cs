/*
 * Requests the list of LED types from the device and decodes the reply as a count byte followed by
 * that many type bytes. GetLedTypesAsync builds the request through CreateCommand, which throws
 * when capability 61 was absent at construction, and hands it to the command processor. The
 * processor then calls back into ResponseDecoder, which forwards to the static
 * DecodeResponseFromAid with this instance's logger. ToBytes and FromBytes are static, so other
 * code can encode or check the two-byte request header without an instance.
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

    internal class SysGetLedTypesV1Command : ISysGetLedTypesV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2; // SysPccAidId

        public static byte CmdId { get; } = 0x10; // Get

        public static byte SubcmdId { get; } = 35; // 0x23

        public const int CapabilityBitIndex = 61; // 0x3d

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public SysGetLedTypesV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is decided once here. Every later CreateCommand call depends on this value.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<byte[]> GetLedTypesAsync()
        {
            var command = this.CreateCommand();

            this._logger?.Debug("Executing SysGetLedTypesV1()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Gives the command a decoder delegate bound to this instance, so decoded output is logged
        /// through this command's logger.
        /// </summary>
        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// Example: [0x02, 0x05, 0x07, 0xAA] gives typeCount 2, types [0x05, 0x07] and
        /// remainingBytes [0xAA], while [0x03, 0x05] throws because four bytes would be needed.
        /// </summary>
        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned insufficient data in response to SysGetLedTypesV1");
            }

            // typeCount
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "Data contains less than the minimum number of bytes for SysGetLedTypesV1");
            }

            // The count is a single byte, so at most 255 types can be reported.
            var typeCount = responseFromAid.Array[responseFromAid.Offset];

            // Rejects a count that claims more bytes than arrived, before any type byte is read.
            if (responseFromAid.Count < typeCount + 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned insufficient data for SysGetLedTypesV1");
            }

            // types
            var types = responseFromAid.Count < 1 + typeCount ? Array.Empty<byte>() : responseFromAid.Skip(1).Take(typeCount).ToArray();

            logger?.Debug(
                $"Decoded SysGetLedTypesV1Response(types: {types.ToHexString(" ")})");

            // decode complete, to be returned to caller

            // packet contains less than minimum decoded byte count, return empty array
            remainingBytes = responseFromAid.Count > Math.Max(1, typeCount + 1)
                ? responseFromAid.Skip(Math.Max(1, typeCount + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return types;
        }

        public IPiccoloCommand<byte[]> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating SysGetLedTypesV1()");
            // ResponseDecoder is passed as a method group. The command invokes it on the reply,
            // not during construction here.
            return new ExtendedPacketizationPiccoloCommand<byte[]>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // Produces the two-byte request [0x10, 0x23].
            return new List<byte> { CmdId, SubcmdId };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Both header bytes are read before any length is checked, so callers must supply at
            // least two bytes.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Only the bytes after the two-byte header are returned.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
