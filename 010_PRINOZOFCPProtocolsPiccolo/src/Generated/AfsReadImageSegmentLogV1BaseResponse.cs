/*
 * Decodes a log-read reply into a record count, a record size, a minor version, the raw reply
 * bytes and a list of typed frames. The constructor hands the input segment to FromBytes, which
 * checks the major version byte, cuts fixed-size records after a six-byte header, and picks a
 * frame class for each record from the major and minor numbers. Whatever follows the records is
 * passed back out as remainingBytes. The class keeps only the consumed part of the input for
 * GetBytes, while ToBytes just copies responseBytes back.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Container for one or more versions of AfsReadImageSegmentLogResponse
    /// </summary>
    internal class AfsReadImageSegmentLogV1BaseResponse : IAfsReadImageSegmentLogV1BaseResponse
    {
        /// <summary>
        /// View over exactly the bytes this response consumed; it shares the caller's array rather
        /// than copying it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadImageSegmentLogV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var fields = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this response, keep only the span from the input start to where
            // the leftover begins. For example, input at offset 10 with leftover starting at
            // offset 76 gives a 66-byte view. With nothing left over, the whole input was
            // consumed.
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            RecordsRead = fields.recordsRead;
            RecordSize = fields.recordSize;
            Minor = fields.minor;
            ResponseBytes = fields.responseBytes;
            Frames = fields.frames;

            RecordsRead.ThrowIfOutOfBounds(nameof(RecordsRead), (ushort)0, (ushort)65535);
            RecordSize.ThrowIfOutOfBounds(nameof(RecordSize), (ushort)0, (ushort)65535);
            Minor.ThrowIfOutOfBounds(nameof(Minor), (byte)0, (byte)255);
        }

        public ushort RecordsRead { get; }

        public ushort RecordSize { get; }

        public byte Minor { get; }

        public IReadOnlyList<byte> ResponseBytes { get; }

        public IReadOnlyList<IAfsReadImageSegmentLogV1BaseFrame> Frames { get; }

        /// <summary>
        /// Re-encodes by copying the stored reply bytes. The header and frames are already inside
        /// responseBytes, so no field is written separately.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var contents = new List<byte>();
            contents.AddRange(responseBytes);

            return contents;
        }

        /// <summary>
        /// Header layout is record count at 0, record size at 2, major at 4, minor at 5, and
        /// records from 6. With recordsRead 3 and recordSize 20, responseBytes covers 6 + 3 * 20 =
        /// 66 bytes, and frame i starts at 6 + 20 * i.
        /// </summary>
        public static (ushort recordsRead, ushort recordSize, byte minor, IReadOnlyList<byte> responseBytes, IReadOnlyList<IAfsReadImageSegmentLogV1BaseFrame> frames) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var recordsRead = bytes.GetUInt16(0);
            var recordSize = bytes.GetUInt16(2);
            var major = bytes.Array[0 + bytes.Offset + 4];
            // Any major other than the one this parser handles stops decoding here, before any
            // record is read.
            if (major != AfsReadImageSegmentLogV1BaseResponse.Major)
            {
                throw new AfsReadImageSegmentMajorVersionException(major);
            }
            var minor = bytes.Array[0 + bytes.Offset + 5];
            var responseBytes = bytes.TakeRange(0, 6 + recordsRead * recordSize).ToArray();
            var frames = new List<IAfsReadImageSegmentLogV1BaseFrame>();
            for (int i = 0; i < recordsRead; i++)
            {
                var decodedFrame = false;
                // A record that runs past the end of the input yields fewer than recordSize bytes,
                // fails both checks below and reaches the exception.
                var frameBytes = bytes.Skip(6 + i * recordSize).Take(recordSize);
                
                // Major 1 with minor 1 is decoded as a format-info frame; every other minor under
                // major 1 falls through to the default frame.
                if (major == 1 && minor == 1 && frameBytes.Count >= recordSize)
                {
                    frames.Add(new AfsReadImageSegmentLogV1FormatInfoFrame(frameBytes));
                    decodedFrame = true;
                }
                if (!decodedFrame && major == 1 && frameBytes.Count >= recordSize)
                {
                    frames.Add(new AfsReadImageSegmentLogV1DefaultFrame(major, minor, frameBytes));
                    decodedFrame = true;
                }
                if (!decodedFrame)
                {
                    throw new PiccoloProtocolCommandException($"Couldn't decode AfsReadImageSegmentLogV1 frame : major == {major}");
                }
            }

            // Bytes past the last record are returned for the caller to decode next; an exact fit
            // returns the shared empty array.
            remainingBytes = bytes.Count > 6 + recordsRead * recordSize ? bytes.Skip(6 + recordsRead * recordSize) : PiccoloProtocolExtensions.EmptyByteArray;
            return (recordsRead, recordSize, minor, responseBytes, frames);
        }

        /// <summary>
        /// Major version of this response format
        /// This parser is currently only rated for version 1
        /// </summary>
        public static byte Major { get; } = 1;

        #region Debug Print
        /// <summary>
        /// Lists frames one per line after the header fields, so the text spans several lines
        /// whenever there is at least one frame.
        /// </summary>
        public override string ToString()
        {
            var strBuilder = new System.Text.StringBuilder("AfsReadImageSegmentLogV1BaseResponse(");
            strBuilder.Append($"RecordsRead: {RecordsRead}");
            strBuilder.Append($", RecordSize: {RecordSize}");
            strBuilder.Append($", Major: {Major}");
            strBuilder.Append($", Minor: {Minor}");
            strBuilder.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            if (Frames.Count > 0)
            {
                strBuilder.AppendLine($", Frames [{Frames.Count}]:");
                for (int i = 0; i < Frames.Count; i++)
                {
                    strBuilder.AppendLine(Frames[i].ToString());
                }
            }
            else
            {
                strBuilder.Append(", Frames [0]");
            }
            strBuilder.Append(")");

            return strBuilder.ToString();
        }

        /// <summary>
        /// Gives the same text as ToString() when includeFrames is true. When it is false, the text
        /// stops after ResponseBytes and leaves out even the frame count.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var strBuilder = new System.Text.StringBuilder("AfsReadImageSegmentLogV1BaseResponse(");
            strBuilder.Append($"RecordsRead: {RecordsRead}");
            strBuilder.Append($", RecordSize: {RecordSize}");
            strBuilder.Append($", Major: {Major}");
            strBuilder.Append($", Minor: {Minor}");
            strBuilder.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            if (includeFrames)
            {
                if (Frames.Count > 0)
                {
                    strBuilder.AppendLine($", Frames [{Frames.Count}]:");
                    for (int i = 0; i < Frames.Count; i++)
                    {
                        strBuilder.AppendLine(Frames[i].ToString());
                    }
                }
                else
                {
                    strBuilder.Append(", Frames [0]");
                }
            }

            strBuilder.Append(")");

            return strBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// Returns the consumed-bytes view set in the constructor rather than responseBytes, so
        /// trailing bytes from the input never appear here.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
