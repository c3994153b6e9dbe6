/*
 * Parses the reply to a system event log read: a 6-byte header (record count, record size, major
 * byte, minor byte) followed by count × size bytes of records. FromBytes walks the records in
 * order, turns each into an NVM frame or a default frame, and reports whatever lies after the
 * records as remaining bytes. The constructor runs FromBytes, keeps only the consumed span as raw
 * bytes, and exposes the decoded header, response bytes and frames. ToBytes re-emits the stored
 * response bytes unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
// ReSharper disable RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    

    internal class AfsReadSystemEventLogV1BaseResponse : IAfsReadSystemEventLogV1BaseResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadSystemEventLogV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow the records, the raw span is cut to end where the remainder
            // begins; with offset 0, 2 records of 30 bytes and 70 input bytes, the remainder
            // starts at 66, so 66 bytes are kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            this.RecordsRead = decoded.RecordsRead;
            this.RecordSize = decoded.RecordSize;
            this.Major = decoded.Major;
            this.Minor = decoded.Minor;
            this.ResponseBytes = decoded.ResponseBytes;

            this.RecordsRead.ThrowIfOutOfBounds(nameof(this.RecordsRead), (ushort)0, ushort.MaxValue);
            this.RecordSize.ThrowIfOutOfBounds(nameof(this.RecordSize), (ushort)0, ushort.MaxValue);
            this.Major.ThrowIfOutOfBounds(nameof(this.Major), (byte)0, byte.MaxValue);
            this.Minor.ThrowIfOutOfBounds(nameof(this.Minor), (byte)0, byte.MaxValue);
            this.Frames = decoded.Frames;
        }
        public ushort RecordsRead { get; }
        public ushort RecordSize { get; }
        public byte Major { get; }
        public byte Minor { get; }
        /// <summary>
        /// Copy of header plus records; ToBytes re-encodes from this.
        /// </summary>
        public IReadOnlyList<byte> ResponseBytes { get; }
        public IReadOnlyList<IAfsReadSystemEventLogV1BaseFrame> Frames { get; }

        public static IReadOnlyList<byte> ToBytes(
            IReadOnlyList<byte> responseBytes)
        {
            // Re-encoding is a plain copy of the response bytes, not a rebuild from the decoded
            // fields or frames.
            var bytes = new List<byte>();
            bytes.AddRange(responseBytes);
            return bytes;
        }

        public static (
            ushort RecordsRead,
            ushort RecordSize,
            byte Major,
            byte Minor,
            IReadOnlyList<byte> ResponseBytes,
            IReadOnlyList<IAfsReadSystemEventLogV1BaseFrame> Frames) FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // Header fields are read without length checks, so the input must hold at least 6
            // bytes.
            var recordsRead = bytes.GetUInt16(0, true);
            var recordSize = bytes.GetUInt16(2, true);
            var major = bytes.Array[bytes.Offset + 4];
            var minor = bytes.Array[bytes.Offset + 5];
            // The consumed length is 6 + recordsRead × recordSize; 3 records of 30 bytes give 96.
            var responseBytes = bytes.TakeRange(0, 6 + recordsRead * recordSize).ToArray();
            var frames = new List<IAfsReadSystemEventLogV1BaseFrame>();
            for (int x = 0; x < recordsRead; x++)
            {
                var frameProcessed = false;

                // Record x starts at 6 + x × recordSize; the length checks below reject a record
                // cut short by the end of the input.
                var frameBytes = bytes.Skip(6 + x * recordSize).Take(recordSize);
                // A full-length record whose first byte is 0x01 becomes an NVM frame; any other
                // full-length record falls through to the default frame.
                if (frameBytes.Count >= (int)recordSize && frameBytes.Array[frameBytes.Offset] == 0x01)
                {
                    frames.Add(new AfsReadSystemEventLogV1NvmFrame(frameBytes));
                    frameProcessed = true;
                }
                
                if (!frameProcessed && frameBytes.Count >= (int)recordSize)
                {
                    frames.Add(new AfsReadSystemEventLogV1DefaultFrame(frameBytes));
                    frameProcessed = true;
                }
                
                // Only a record shorter than recordSize gets here, so a truncated response fails
                // as a whole rather than yielding some of its frames.
                if (!frameProcessed)
                {
                    throw new PiccoloProtocolCommandException("Couldn't decode AfsReadSystemEventLogV1 frame");
                }
            }
            // Bytes past the last record are handed back to the caller; when none are left the
            // shared empty segment is used.
            remainingBytes = bytes.Count > 6 + recordsRead * recordSize ? bytes.Skip(6 + recordsRead * recordSize) : PiccoloProtocolExtensions.EmptyByteArray;
            return (recordsRead, recordSize, major, minor, responseBytes, frames);
        }

        public override string ToString()
        {
            var strBuilder = new StringBuilder(nameof(AfsReadSystemEventLogV1BaseResponse) + "(");
            strBuilder.Append($"{nameof(this.RecordsRead)}: {this.RecordsRead}");
            strBuilder.Append($", {nameof(this.RecordSize)}: {this.RecordSize}");
            strBuilder.Append($", {nameof(this.Major)}: {this.Major}");
            strBuilder.Append($", {nameof(this.Minor)}: {this.Minor}");
            strBuilder.Append($", {nameof(this.ResponseBytes)}: [{this.ResponseBytes.Count}] {this.ResponseBytes.ToHexString(" ")}");
            // Each frame is printed on its own line; ToString(bool) below produces the same text
            // with the frame list optional.
            if (this.Frames.Count > 0)
            {
                strBuilder.AppendLine($", Frames [{this.Frames.Count}]:");
                for (var d = 0; d < this.Frames.Count; d++)
                {
                    strBuilder.AppendLine(this.Frames[d].ToString());
                }
            }
            else
            {
                strBuilder.Append($", Frames [0]");
            }
           
            strBuilder.Append(")");
            return strBuilder.ToString();
        }
        public string ToString(bool includeFrames)
        {
            var strBuilder = new StringBuilder(nameof(AfsReadSystemEventLogV1BaseResponse) + "(");
            strBuilder.Append($"{nameof(this.RecordsRead)}: {this.RecordsRead}");
            strBuilder.Append($", {nameof(this.RecordSize)}: {this.RecordSize}");
            strBuilder.Append($", {nameof(this.Major)}: {this.Major}");
            strBuilder.Append($", {nameof(this.Minor)}: {this.Minor}");
            strBuilder.Append($", {nameof(this.ResponseBytes)}: [{this.ResponseBytes.Count}] {this.ResponseBytes.ToHexString(" ")}");
            // With includeFrames false only the header fields and the raw response bytes are
            // printed.
            if (includeFrames)
            {
                if (this.Frames.Count > 0)
                {
                    strBuilder.AppendLine($", Frames [{this.Frames.Count}]:");
                    for (var d = 0; d < this.Frames.Count; d++)
                    {
                        strBuilder.AppendLine(this.Frames[d].ToString());
                    }
                }
                else
                {
                    strBuilder.Append($", Frames [0]");
                }
            }
            strBuilder.Append(")");
            return strBuilder.ToString();
        }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
