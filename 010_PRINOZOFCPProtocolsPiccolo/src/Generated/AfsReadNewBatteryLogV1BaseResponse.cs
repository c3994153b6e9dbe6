/*
 * Decodes the reply to a new-battery log read into header fields and one frame per record.
 * FromBytes reads a 6-byte header: records read and record size as 16-bit values, then one major
 * and one minor version byte. It then slices the records of recordSize bytes that follow and picks
 * a frame type for each one from the version. The constructor runs it, keeps only the consumed
 * bytes as the raw form, and hands any trailing bytes back through remainingBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class AfsReadNewBatteryLogV1BaseResponse : IAfsReadNewBatteryLogV1BaseResponse {
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadNewBatteryLogV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow the response, the raw slice is cut to end where remainingBytes
            // starts, so GetBytes covers only this response. For example, offset 10 with 2 records
            // of 4 bytes consumes 6 + 8 = 14 bytes, remainingBytes starts at 24, and the slice is
            // 14 bytes long. With nothing left over, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;


            RecordsRead = decoded.recordsRead;
            RecordSize = decoded.recordSize;
            Major = decoded.major;
            Minor = decoded.minor;
            ResponseBytes = decoded.responseBytes;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RecordsRead, nameof(RecordsRead), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RecordSize, nameof(RecordSize), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Major, nameof(Major), byte.MinValue, byte.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Minor, nameof(Minor), byte.MinValue, byte.MaxValue);
            Frames = decoded.frames;
        }

        /// <summary>Number of records read</summary>
        public ushort RecordsRead { get; }

        /// <summary>Record size in bytes</summary>
        public ushort RecordSize { get; }

        /// <summary>Log version major number</summary>
        public byte Major { get; }

        /// <summary>Log version minor number</summary>
        public byte Minor { get; }

        /// <summary>Response bytes the frames are decoded from</summary>
        public IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>Frames decoded from ResponseBytes</summary>
        public IReadOnlyList<IAfsReadNewBatteryLogV1BaseFrame> Frames { get; }

        /// <summary>
        /// ResponseBytes already begins with the 6-byte header, so serializing only copies it into
        /// a new list; the decoded header fields and frames are not written separately.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes) {
            var result = new List<byte>();

            result.AddRange(responseBytes);
            return result;
        }

        public static (ushort recordsRead, ushort recordSize, byte major, byte minor, IReadOnlyList<byte> responseBytes, IReadOnlyList<IAfsReadNewBatteryLogV1BaseFrame> frames) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // There is no minimum-length check here, so the input must hold at least the 6 header
            // bytes before these reads.
            var recordsRead = bytes.GetUInt16(0, true);
            var recordSize = bytes.GetUInt16(2, true);
            var major = bytes.Array[bytes.Offset + 4];
            var minor = bytes.Array[bytes.Offset + 5];
            // The copied response covers the header plus all records: 3 records of 4 bytes give 6
            // + 3 * 4 = 18 bytes.
            var responseBytes = bytes.TakeRange(0, 6 + recordsRead * recordSize).ToArray();
            var frames = new List<IAfsReadNewBatteryLogV1BaseFrame>();

            for (var i = 0; i < recordsRead; ++i) {
                var processed = false;
                // Record i starts right after the header at 6 + i * recordSize, e.g. record 2 of
                // 4-byte records at offset 14; on short input Take can yield fewer than recordSize
                // bytes.
                var frameBytes = bytes.Skip(6 + i * recordSize).Take(recordSize);

                // Version 1.1 records of full length get the specific V1a frame.
                if (major == 1 && minor == 1 && frameBytes.Count >= recordSize) {
                    frames.Add(new AfsReadNewBatteryLogV1NewBatteryV1aFrame(frameBytes));
                    processed = true;
                }

                // Any other version, still with a full-length record, falls back to the default
                // frame, which keeps major and minor so it can be converted later.
                if (!processed && frameBytes.Count >= recordSize) {
                    frames.Add(new AfsReadNewBatteryLogV1DefaultFrame(major, minor, frameBytes));
                    processed = true;
                }

                // Only a record shorter than recordSize reaches this point, so truncated input
                // fails the whole decode instead of yielding a partial frame.
                if (!processed) {
                    throw new PiccoloProtocolCommandException("Couldn't decode AfsReadNewBatteryLogV1 frame");
                }
            }
            // Bytes past the header and records are passed on to the caller; otherwise the shared
            // empty array is returned.
            remainingBytes = bytes.Count > 6 + recordsRead * recordSize ? bytes.Skip(6 + recordsRead * recordSize) : PiccoloProtocolExtensions.EmptyByteArray;
            return (recordsRead, recordSize, major, minor, responseBytes, frames);
        }

        /// <summary>
        /// With frames present, each frame's own text goes on its own line after the header fields.
        /// </summary>
        public override string ToString() {
            var result = new StringBuilder($"AfsReadNewBatteryLogV1BaseResponse(");
            result.Append($"RecordsRead: {RecordsRead}");
            result.Append($", RecordSize: {RecordSize}");
            result.Append($", Major: {Major}");
            result.Append($", Minor: {Minor}");
            result.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            if (Frames.Count > 0) {
                result.AppendLine($", Frames [{Frames.Count}]:");
                for (var i = 0; i < Frames.Count; ++i) {
                    result.AppendLine($"{Frames[i]}");
                }
            } else {
                result.Append($", Frames [0]");
            }
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Same text as ToString, except that with includeFrames false the frame section is left
        /// out entirely.
        /// </summary>
        public string ToString(bool includeFrames) {
            var result = new StringBuilder($"AfsReadNewBatteryLogV1BaseResponse(");
            result.Append($"RecordsRead: {RecordsRead}");
            result.Append($", RecordSize: {RecordSize}");
            result.Append($", Major: {Major}");
            result.Append($", Minor: {Minor}");
            result.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            if (includeFrames) {
                if (Frames.Count > 0) {
                    result.AppendLine($", Frames [{Frames.Count}]:");
                    for (var i = 0; i < Frames.Count; ++i) {
                        result.AppendLine($"{Frames[i]}");
                    }
                } else {
                    result.Append($", Frames [0]");
                }
            }
            result.Append(")");
            return result.ToString();
        }


        /// <summary>
        /// Returns the segment trimmed in the constructor, which still refers to the caller's
        /// array.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() {
            return _rawBytes;
        }
    }
}
