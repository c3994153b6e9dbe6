/*
 * Builds the AFS check request for a region of a file and decodes the device's 16-bit reply.
 * CreateCommand validates the arguments and lays out an 11-byte frame: command code, file id, file
 * type, partition byte, 24-bit offset and 24-bit count. It then hands DecodeResponse to the
 * command object, which calls it on the reply; the decoder returns the first two bytes and passes
 * the rest back as remainingBytes.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.AFS
{
    /// <summary>
    /// Factory class for the <c>AFS Check</c> command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CheckV1 instead.")]
    public class AfsCheckCommandFactory:
        IAfsCheckCommandFactory
    {
        /// <summary>
        /// Filled in by the component framework through the NeedsDependency attribute, since there
        /// is no constructor; it is used only for the debug trace.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public IPiccoloCommand<ushort> CreateCommand(int fileId, FileType fileType, bool readActivePartition, int byteOffset, int byteCount)
        {
            // The ranges match the field widths: 65535 is the largest 16-bit value and 16777215
            // (2^24 - 1) the largest 24-bit one, so the casts and 24-bit encodings below cannot
            // lose bits.
            fileId.ThrowIfOutOfBounds(nameof(fileId), 0, 65535);
            byteOffset.ThrowIfOutOfBounds(nameof(byteOffset), 0, 16777215);
            byteCount.ThrowIfOutOfBounds(nameof(byteCount), 0, 16777215);

            var fileIdShort = (ushort)fileId;
            var formattedCommand = new global::System.Collections.Generic.List<byte>
            {
                // Example: fileId 300 is 0x012C, so the bytes after code 40 are 0x01 and then
                // 0x2C.
                CommandCode,
                fileIdShort.HighByte(),
                fileIdShort.LowByte(),
                (byte)fileType,
                AfsReadCommandFactory.GetPartitionByte(readActivePartition)
            };

            formattedCommand.AddRange(byteOffset.To24BitBigEndianInt());
            formattedCommand.AddRange(byteCount.To24BitBigEndianInt());

            // The message is passed as a lambda, so building the hex string is left to the logger.
            _logger.Debug(() => $"Creating check command: {formattedCommand.ToHexString(" ")}.");

            return new ExtendedPacketizationPiccoloCommand<ushort>(
                AfsCommandFactory.AfsServiceType,
                formattedCommand,
                isProgrammingLockRequired: true,
                DecodeResponse);
        }

        private static ushort DecodeResponse(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            var remainingBytesView = (global::System.Collections.Generic.IReadOnlyList<byte>)responseFromAid;

            // Fewer than two bytes cannot hold the result, so the reply is rejected rather than
            // read past its end.
            if (remainingBytesView.Count < 2)
            {
                throw new InvalidOperationException($"Aid returned result of incorrect length: {remainingBytesView.ToHexString(" ")}. "
                                                    + $"At least 2 bytes are expected.");
            }

            // Bytes after the two-byte result are handed back for whatever follows in the same
            // reply.
            remainingBytes = responseFromAid.Skip(2);

            return (ushort)remainingBytesView.GetShort(0);
        }

        /// <inheritdoc />
        public byte CommandCode { get; } = 40;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 8;
    }
}
