/*
 * Decodes the reply to a generic log read into header fields and one flat data block of
 * recordsRead * recordSize bytes, leaving record boundaries to the caller. The constructor runs
 * FromBytes, keeps only the consumed part of the input as raw bytes, and returns any bytes after
 * the block through remainingBytes. ToBytes writes the same 6-byte header and the data back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class InternalAfsReadLogV1Response : IInternalAfsReadLogV1Response {
        private readonly ArraySegment<byte> _rawBytes;

        public InternalAfsReadLogV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // With trailing bytes, the raw slice ends where remainingBytes begins: 4 records of 2
            // bytes consume 6 + 8 = 14 bytes, so the slice is 14 long. Otherwise the whole input
            // is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;


            RecordsRead = decoded.recordsRead;
            RecordSize = decoded.recordSize;
            Major = decoded.major;
            Minor = decoded.minor;
            Data = decoded.data;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RecordsRead, nameof(RecordsRead), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RecordSize, nameof(RecordSize), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Major, nameof(Major), byte.MinValue, byte.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Minor, nameof(Minor), byte.MinValue, byte.MaxValue);
        }

        /// <summary>Number of records read</summary>
        public ushort RecordsRead { get; }

        /// <summary>Record size in bytes</summary>
        public ushort RecordSize { get; }

        /// <summary>Log version major number</summary>
        public byte Major { get; }

        /// <summary>Log version minor number</summary>
        public byte Minor { get; }

        /// <summary>Data</summary>
        public IReadOnlyList<byte> Data { get; }

        public static IReadOnlyList<byte> ToBytes(ushort recordsRead, ushort recordSize, byte major, byte minor, IReadOnlyList<byte> data) {
            var result = new List<byte>();

            // Header order matches FromBytes: two 16-bit values, then the two version bytes, then
            // the data.
            result.AddRange(recordsRead.ToBigEndianBytes(2));
            result.AddRange(recordSize.ToBigEndianBytes(2));
            result.AddRange(major.ToBigEndianBytes(1));
            result.AddRange(minor.ToBigEndianBytes(1));
            result.AddRange(data);

            // padding up to the minimum number of bytes
            if (result.Count < 4) {
                result.AddRange(new byte[4 - result.Count]);
            }

            return result;
        }

        public static (ushort recordsRead, ushort recordSize, byte major, byte minor, IReadOnlyList<byte> data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            if (bytes.Count < 4) {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AfsReadLogV1");
            }

            var recordsRead = bytes.GetUInt16(0, true);
            var recordSize = bytes.GetUInt16(2, true);
            var major = bytes.Array[bytes.Offset + 4];
            var minor = bytes.Array[bytes.Offset + 5];
            // If the input is shorter than the header plus all records, data becomes empty so the
            // check below fails; for example, 2 records of 8 bytes need 22 bytes.
            var data = bytes.Count < 6 + recordsRead * recordSize ? Array.Empty<byte>() : bytes.Skip(6).Take(recordsRead * recordSize).ToArray();

            // Truncated input throws. With 0 records or a record size of 0 the expected length is
            // 0, and an empty block passes.
            if (data.Length < recordsRead * recordSize) {
                throw new ArgumentOutOfRangeException(nameof(data), $"Bytes count is less than expected array length recordsRead * recordSize.");
            }

            // Anything after the header and data is passed on; otherwise the shared empty array is
            // returned.
            remainingBytes = bytes.Count > 6 + data.Length ? bytes.Skip(6 + data.Length) : PiccoloProtocolExtensions.EmptyByteArray;
            return (recordsRead, recordSize, major, minor, data);
        }

        public override string ToString() {
            var result = new StringBuilder($"AfsReadLogV1Response(");
            result.Append($"RecordsRead: {RecordsRead}");
            result.Append($", RecordSize: {RecordSize}");
            result.Append($", Major: {Major}");
            result.Append($", Minor: {Minor}");
            result.Append($", Data: [{Data.Count}] {Data.ToHexString(" ")}");
            // Raw bytes are printed too, since Data alone leaves out the header.
            result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Returns the slice trimmed in the constructor, which still refers to the caller's array.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() {
            return _rawBytes;
        }
    }
}
