/*
 * Builds the AFS read request for a byte range of a file and decodes the length-prefixed data the
 * device returns. CreateCommand checks the ranges and writes code 39, file id, file type,
 * partition byte, a 24-bit offset and a 24-bit count, then attaches DecodeResponse. The decoder
 * reads a 3-byte length, checks that that many bytes are present, returns them, and passes
 * anything after them back as remainingBytes. The check, get-attributes and write factories also
 * call GetPartitionByte, so its values affect all four commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.AFS
{
    /// <summary>
    /// Factory class for the read command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadV1 instead.")]
    public class AfsReadCommandFactory:
        IAfsReadCommandFactory
    {
        /// <summary>
        /// The size of the length prefix at the start of every read reply.
        /// </summary>
        private const int LengthBytesCountInResponse = 3;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public IPiccoloCommand<IReadOnlyList<byte>> CreateCommand(int fileId, FileType fileType, bool readActivePartition, int byteOffset, int byteCount)
        {
            // byteOffset and byteCount are limited to 16777215 because each is sent in three
            // bytes.
            fileId.ThrowIfOutOfBounds(nameof(fileId), 0, 65535);
            byteOffset.ThrowIfOutOfBounds(nameof(byteOffset), 0, 16777215);
            byteCount.ThrowIfOutOfBounds(nameof(byteCount), 0, 16777215);

            var fileIdShort = (ushort)fileId;
            var formattedCommand = new List<byte>(7)
            {
                CommandCode,
                fileIdShort.HighByte(),
                fileIdShort.LowByte(),
                (byte)fileType,
                GetPartitionByte(readActivePartition)
            };

            formattedCommand.AddRange(byteOffset.To24BitBigEndianInt());
            formattedCommand.AddRange(byteCount.To24BitBigEndianInt());

            _logger.Debug(() => $"Creating read command: {formattedCommand.ToHexString(" ")}.");

            return new ExtendedPacketizationPiccoloCommand<IReadOnlyList<byte>>(
                AfsCommandFactory.AfsServiceType,
                formattedCommand,
                isProgrammingLockRequired: true,
                DecodeResponse);
        }

        /// <summary>
        /// Example: if the 3-byte prefix gives 5 and eight bytes follow it, the first five are
        /// returned and the last three become remainingBytes.
        /// </summary>
        private static IReadOnlyList<byte> DecodeResponse(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            var remainingBytesView = (IReadOnlyList<byte>)responseFromAid;

            if (remainingBytesView.Count < LengthBytesCountInResponse)
            {
                throw new InvalidOperationException($"Aid returned result of incorrect length: {remainingBytesView.ToHexString(" ")}. "
                                                    + $"At least {LengthBytesCountInResponse} bytes are expected.");
            }

            var lengthBytes = remainingBytesView.Take(LengthBytesCountInResponse).ToArray();
            var responseBytesCount = (int)lengthBytes.ToUIntBigEndian();
            // From here on the view holds only the payload, so the length check and the Take below
            // count from its start.
            remainingBytesView = remainingBytesView.Skip(LengthBytesCountInResponse).ToArray();

            // A declared length longer than the data received is treated as an error, not as a
            // short read.
            if (responseBytesCount > remainingBytesView.Count)
            {
                throw new InvalidOperationException($"Aid returned result of incorrect length: {remainingBytesView.ToHexString(" ")}. "
                                                    + $"Bytes count is less than expected length {LengthBytesCountInResponse + responseBytesCount}.");
            }

            // The skip covers the prefix plus the payload and is taken on the original segment,
            // not on the copied view.
            remainingBytes = responseFromAid.Skip(LengthBytesCountInResponse + responseBytesCount);

            return remainingBytesView.Take(responseBytesCount).ToArray();
        }

        /// <summary>
        /// Internal so the other AFS factories in this assembly produce the same partition byte.
        /// </summary>
        internal static byte GetPartitionByte(bool isActivePartition)
        {
            // Although the FCP document specifies a single byte value for what's essentially a Boolean,
            // the Aid FCP table contains more specific values, as done here.
            return (byte)(isActivePartition ? 0 : 4);
        }

        /// <inheritdoc />
        public byte CommandCode { get; } = 39;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 7;
    }
}
