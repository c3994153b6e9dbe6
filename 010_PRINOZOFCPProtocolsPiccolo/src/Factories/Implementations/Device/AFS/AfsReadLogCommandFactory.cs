/*
 * Builds the AFS read-log request for a run of log records and decodes the reply into
 * AfsLogRecords. CreateCommand packs nine bytes: code 50, file id, file type, a reserved zero, a
 * signed start index and a record count. CreateResponseDecoder returns a local function that
 * captures the file id and start index, because the reply carries neither. The decoder reads a
 * 6-byte header, slices the payload into fixed-length records and numbers them from the start
 * index.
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
    /// Factory class for the <c>AFS Read Log</c> command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadLogV1 instead.")]
    public class AfsReadLogCommandFactory:
        IAfsReadLogCommandFactory
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public IPiccoloCommand<AfsLogRecords> CreateCommand(int fileId, FileType fileType, int recordIndex, int numberOfRecords)
        {
            fileId.ThrowIfOutOfBounds(nameof(fileId), 0, 65535);
            // The start index is signed, so it is limited to the 16-bit signed range; its sign
            // also sets the numbering direction in the decoder.
            recordIndex.ThrowIfOutOfBounds(nameof(recordIndex), -32_768, 32767);
            numberOfRecords.ThrowIfOutOfBounds(nameof(numberOfRecords), 0, 65535);

            var fileIdShort = (ushort)fileId;
            // Casting a negative index to ushort keeps its two's-complement bits; for example, -1
            // becomes 0xFFFF and is sent as 0xFF 0xFF.
            var recordIndexInt = (ushort)recordIndex;
            var numberOfRecordsShort = (ushort)numberOfRecords;
            var formattedCommand = new[]
            {
                CommandCode,
                fileIdShort.HighByte(),
                fileIdShort.LowByte(),
                (byte)fileType,
                (byte)0, // Reserved
                recordIndexInt.HighByte(),
                recordIndexInt.LowByte(),
                numberOfRecordsShort.HighByte(),
                numberOfRecordsShort.LowByte()
            };

            _logger.Debug(() => $"Creating read log command: {formattedCommand.ToHexString(" ")}.");

            // A decoder is built for each command so that it can remember this call's fileId and
            // recordIndex.
            return new ExtendedPacketizationPiccoloCommand<AfsLogRecords>(
                PiccoloServiceType.Programming,
                formattedCommand,
                isProgrammingLockRequired: true,
                CreateResponseDecoder(fileId, recordIndex));
        }

        private static ExtendedPacketizationPiccoloCommand<AfsLogRecords>.ResponseDecoder CreateResponseDecoder(
            int fileId,
            int firstAfsLogRecordIndex)
        {
            AfsLogRecords Decode(
                ArraySegment<byte> responseFromAid,
                out ArraySegment<byte> remainingBytes)
            {
                var remainingBytesView = (IReadOnlyList<byte>)responseFromAid;
                // The header holds the record count (2 bytes), the record length (2 bytes), and
                // the version major and minor (1 byte each).
                const int nonDataLength = 6; // 2+2+1+1

                if (remainingBytesView.Count < nonDataLength)
                {
                    throw new InvalidOperationException($"Aid returned result of incorrect length: {remainingBytesView.ToHexString(" ")}. "
                                                        + $"At least {nonDataLength} bytes are expected.");
                }

                int numberOfRecords = (ushort)remainingBytesView.GetShort(0);
                int recordLength = (ushort)remainingBytesView.GetShort(2);
                var version = new Version(remainingBytesView[4], remainingBytesView[5]);

                remainingBytesView = remainingBytesView.Skip(nonDataLength).ToArray();

                // Example: 3 records of 16 bytes need 48 bytes after the header; fewer bytes
                // throw, and any extra bytes are left over.
                int totalRecordByteCount = numberOfRecords * recordLength;
                if (totalRecordByteCount > remainingBytesView.Count)
                {
                    throw new InvalidOperationException($"Aid returned result of incorrect length: {remainingBytesView.ToHexString(" ")}. "
                                                        + $"Bytes count is less than expected length {nonDataLength + totalRecordByteCount}.");
                }

                var recordBytes = remainingBytesView.Take(totalRecordByteCount).ToArray();

                var records = new List<AfsLogRecord>();
                // This is the numbering step: records count down from a negative start and up from
                // zero or a positive start. For example, start -1 gives -1, -2, -3 and start 5
                // gives 5, 6, 7.
                int index = firstAfsLogRecordIndex < 0 ? -1 : 1;
                int recordIndex = firstAfsLogRecordIndex;
                for (int i = 0; i < numberOfRecords; i++)
                {
                    // Each record gets its own array, so an AfsLogRecord does not share bytes with
                    // the reply buffer.
                    var record = new byte[recordLength];
                    Array.Copy(recordBytes, i * recordLength, record, 0, recordLength);
                    records.Add(new AfsLogRecord(recordIndex, record));

                    recordIndex += index;
                }

                // Bytes past the header and the declared records are returned to the caller.
                remainingBytes = responseFromAid.Skip(nonDataLength + totalRecordByteCount);

                return new AfsLogRecords(fileId, version, records);
            }

            return Decode;
        }

        /// <inheritdoc />
        public byte CommandCode { get; } = 50;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 18;
    }
}
