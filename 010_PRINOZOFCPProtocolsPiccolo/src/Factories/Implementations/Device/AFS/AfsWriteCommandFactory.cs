/*
 * Builds the AFS write request that carries data into a file at a byte offset on the chosen
 * partition. The header matches the read command's: code 38, file id, file type, partition byte
 * and a 24-bit offset. A 24-bit length taken from the data itself follows, then the data bytes.
 * The command expects no response data.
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
    /// Factory class for the <c>AFS Write</c> command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteV1 instead.")]
    public class AfsWriteCommandFactory:
        IAfsWriteCommandFactory
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(int fileId, FileType fileType, bool readActivePartition, int byteOffset, IEnumerable<byte> data)
        {
            // The id goes into two bytes and the offset into three, hence these limits.
            fileId.ThrowIfOutOfBounds(nameof(fileId), 0, 65535);
            byteOffset.ThrowIfOutOfBounds(nameof(byteOffset), 0, 16777215);

            // The sequence is enumerated only once here, so the length field and the payload come
            // from the same snapshot.
            var dataBytes = data.ToArray();
            // The length is sent in three bytes, so at most 16777215 data bytes fit in one write.
            dataBytes.Length.ThrowIfOutOfBounds(nameof(data), 0, 16777215);

            var fileIdShort = (ushort)fileId;
            var formattedCommand = new List<byte>
            {
                CommandCode,
                fileIdShort.HighByte(),
                fileIdShort.LowByte(),
                (byte)fileType,
                AfsReadCommandFactory.GetPartitionByte(readActivePartition)
            };

            formattedCommand.AddRange(byteOffset.To24BitBigEndianInt());
            formattedCommand.AddRange(dataBytes.Length.To24BitBigEndianInt());
            // The payload goes last, directly after its length field.
            formattedCommand.AddRange(dataBytes);

            _logger.Debug(() => $"Creating write command: {formattedCommand.ToHexString(" ")}.");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                formattedCommand,
                isProgrammingLockRequired: true);
        }

        /// <inheritdoc />
        public byte CommandCode { get; } = 38;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 6;
    }
}
