/*
 * Parses the reply to an exception-log read: a 6-byte header (records read, record size, major,
 * minor) followed by recordsRead records of recordSize bytes each. FromBytes walks the records in
 * order and gives each one the first frame type that matches, from the most specific match on
 * section, exception code and exception type down to a default frame. Any bytes after the records
 * come back as remainingBytes. The constructor keeps only the bytes this reply used, so GetBytes
 * and ToBytes reproduce the header and records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadExceptionLogV1BaseResponse : IAfsReadExceptionLogV1BaseResponse
    {
        readonly ArraySegment<byte> _rawBytes;

        public ushort RecordsRead { get; }
        public ushort RecordSize { get; }
        public byte Major { get; }
        public byte Minor { get; }
        public IReadOnlyList<byte> ResponseBytes { get; }
        public IReadOnlyList<IAfsReadExceptionLogV1BaseFrame> Frames { get; }

        public AfsReadExceptionLogV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var innerData = FromBytes(rawBytes, out remainingBytes);

            // When bytes follow the reply, the kept segment is cut to end where remainingBytes
            // starts. The length is the difference of the two offsets, so it expects
            // remainingBytes to lie in the same array after rawBytes. With no trailing bytes the
            // whole input is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            RecordsRead = innerData.recordsRead;
            RecordSize = innerData.recordSize;
            Major = innerData.major;
            Minor = innerData.minor;
            ResponseBytes = innerData.responseBytes;

            RecordsRead.ThrowIfOutOfBounds("RecordsRead", min: 0, max: 65535);
            RecordSize.ThrowIfOutOfBounds("RecordSize", min: 0, max: 65535);
            Major.ThrowIfOutOfBounds("Major", min: 0, max: 255);
            Minor.ThrowIfOutOfBounds("Minor", min: 0, max: 255);
            Frames = innerData.frames;
        }

        /// <summary>
        /// ResponseBytes already holds the header and every record, so encoding is a plain copy of
        /// it.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            IReadOnlyList<byte> responseBytes)
        {
            var bytes = new List<byte>();
            bytes.AddRange(responseBytes);
            return bytes;
        }

        /// <summary>
        /// Header offsets: 0-1 recordsRead, 2-3 recordSize, 4 major, 5 minor; record ii starts at 6
        /// + ii * recordSize. For example, 2 records of 16 bytes sit at offsets 6 and 22, and the
        /// reply ends at 38.
        /// </summary>
        public static (ushort recordsRead, ushort recordSize, byte major, byte minor, IReadOnlyList<byte> responseBytes, IReadOnlyList<IAfsReadExceptionLogV1BaseFrame> frames) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var recordsRead = ((IReadOnlyList<byte>)bytes).GetUInt16(0);
            var recordSize = ((IReadOnlyList<byte>)bytes).GetUInt16(2);
            var major = bytes.Array[bytes.Offset + 4];
            var minor = bytes.Array[bytes.Offset + 5];
            // Keeps the header plus the whole record area, from the segment start to 6 +
            // recordsRead * recordSize, as a new array.
            var responseBytes = bytes
                .TakeRange(0, 6 + recordsRead * recordSize)
                .ToArray();
            var frames = new List<IAfsReadExceptionLogV1BaseFrame>();
            // Each record is tried against the candidates in a fixed order and stops at the first
            // match. The order matters because later checks are looser than earlier ones.
            for (var ii = 0; ii < recordsRead; ii++)
            {
                var frameHasBeenDecoded = false;
                // Slice for one record. The length checks below guard against a buffer that ends
                // before recordSize bytes are available; in that case no branch matches and the
                // record throws.
                var data = bytes
                    .Skip(6 + ii * recordSize)
                    .Take(recordSize);
                // try to decode AfsReadExceptionLogV1QpAssertionRecordFrame (section 32)
                if (data.Count >= recordSize)
                {
                    // Matching uses the section at offset 0, the exception code at 2 and, for the
                    // Qp checks, the exception type at 8. A section-32 QpException record with
                    // type LineNumber becomes an assertion frame.
                    var section = ((IReadOnlyList<byte>)data).GetUInt16(0);
                    var exceptionCode = (EzairoCm3ExceptionCodes)((IReadOnlyList<byte>)data).GetUInt16(2);
                    var exceptionType = (EzairoCm3QpExceptionTypes)((IReadOnlyList<byte>)data).GetUInt16(8);
                    if (section == 32 &&
                        exceptionCode == EzairoCm3ExceptionCodes.QpException &&
                        exceptionType == EzairoCm3QpExceptionTypes.LineNumber)
                    {
                        frames.Add(new AfsReadExceptionLogV1QpAssertionRecordFrame(data));
                        frameHasBeenDecoded = true;
                    }
                }
                // try to decode AfsReadExceptionLogV1QpErrorRecordFrame (section 32)
                if (!frameHasBeenDecoded && data.Count >= recordSize)
                {
                    // Same fields as above; type ErrorId selects the error-record frame. Both Qp
                    // checks must stay ahead of the broader QpException check further down, which
                    // would otherwise take these records.
                    var section = ((IReadOnlyList<byte>)data).GetUInt16(0);
                    var exceptionCode = (EzairoCm3ExceptionCodes)((IReadOnlyList<byte>)data).GetUInt16(2);
                    var exceptionType = (EzairoCm3QpExceptionTypes)((IReadOnlyList<byte>)data).GetUInt16(8);
                    if (section == 32 &&
                        exceptionCode == EzairoCm3ExceptionCodes.QpException &&
                        exceptionType == EzairoCm3QpExceptionTypes.ErrorId)
                    {
                        frames.Add(new AfsReadExceptionLogV1QpErrorRecordFrame(data));
                        frameHasBeenDecoded = true;
                    }
                }
                // try to decode AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame (section 0)
                if (!frameHasBeenDecoded && data.Count >= recordSize)
                {
                    var section = ((IReadOnlyList<byte>)data).GetUInt16(0);
                    // In section 0 the code is read as a GeneralExceptionCodes value. Only
                    // BootloaderDoubleException is matched here; other section-0 records fall
                    // through to the general frame below.
                    var exceptionCode = (GeneralExceptionCodes)((IReadOnlyList<byte>)data).GetUInt16(2);
                    if (section == 0 &&
                        exceptionCode == GeneralExceptionCodes.BootloaderDoubleException)
                    {
                        frames.Add(new AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame(data));
                        frameHasBeenDecoded = true;
                    }
                }
                // try to decode AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame (section 16)
                if (!frameHasBeenDecoded && data.Count >= recordSize)
                {
                    var section = ((IReadOnlyList<byte>)data).GetUInt16(0);
                    // Section 16 codes are read as EzairoCfxExceptionCodes. Double and
                    // InterimWatchdog get their own frames, and other section-16 records fall
                    // through to the Cfx exception frame.
                    var exceptionCode = (EzairoCfxExceptionCodes)((IReadOnlyList<byte>)data).GetUInt16(2);
                    if (section == 16 &&
                        exceptionCode == EzairoCfxExceptionCodes.Double)
                    {
                        frames.Add(new AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame(data));
                        frameHasBeenDecoded = true;
                    }
                }
                // try to decode AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame (section 16)
                if (!frameHasBeenDecoded && data.Count >= recordSize)
                {
                    var section = ((IReadOnlyList<byte>)data).GetUInt16(0);
                    var exceptionCode = (EzairoCfxExceptionCodes)((IReadOnlyList<byte>)data).GetUInt16(2);
                    if (section == 16 &&
                        exceptionCode == EzairoCfxExceptionCodes.InterimWatchdog)
                    {
                        frames.Add(new AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame(data));
                        frameHasBeenDecoded = true;
                    }
                }
                // try to decode AfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame (section 32)
                if (!frameHasBeenDecoded && data.Count >= recordSize)
                {
                    var section = ((IReadOnlyList<byte>)data).GetUInt16(0);
                    // Section-32 codes other than QpException are matched here: HardwareWatchdog
                    // in this branch and NvmWriteError in the next.
                    var exceptionCode = (EzairoCm3ExceptionCodes)((IReadOnlyList<byte>)data).GetUInt16(2);
                    if (section == 32 &&
                        exceptionCode == EzairoCm3ExceptionCodes.HardwareWatchdog)
                    {
                        frames.Add(new AfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame(data));
                        frameHasBeenDecoded = true;
                    }
                }
                // try to decode AfsReadExceptionLogV1Cm3NvmWriteErrorFrame (section 32)
                if (!frameHasBeenDecoded && data.Count >= recordSize)
                {
                    var section = ((IReadOnlyList<byte>)data).GetUInt16(0);
                    var exceptionCode = (EzairoCm3ExceptionCodes)((IReadOnlyList<byte>)data).GetUInt16(2);
                    if (section == 32 &&
                        exceptionCode == EzairoCm3ExceptionCodes.NvmWriteError)
                    {
                        frames.Add(new AfsReadExceptionLogV1Cm3NvmWriteErrorFrame(data));
                        frameHasBeenDecoded = true;
                    }
                }
                // try to decode AfsReadExceptionLogV1QpExceptionRecordFrame (section 32)
                if (!frameHasBeenDecoded && data.Count >= recordSize)
                {
                    var section = ((IReadOnlyList<byte>)data).GetUInt16(0);
                    // A section-32 QpException record lands here when its type at offset 8 is
                    // neither LineNumber nor ErrorId.
                    var exceptionCode = (EzairoCm3ExceptionCodes)((IReadOnlyList<byte>)data).GetUInt16(2);
                    if (section == 32 &&
                        exceptionCode == EzairoCm3ExceptionCodes.QpException)
                    {
                        frames.Add(new AfsReadExceptionLogV1QpExceptionRecordFrame(data));
                        frameHasBeenDecoded = true;
                    }
                }
                // try to decode AfsReadExceptionLogV1CfxExceptionRecordFrame (section 16)
                if (!frameHasBeenDecoded && data.Count >= recordSize &&
                    ((IReadOnlyList<byte>)data).GetUInt16(0) == 16)
                {
                    // Catch-all for section 16, matched on the section alone after every specific
                    // section-16 check.
                    frames.Add(new AfsReadExceptionLogV1CfxExceptionRecordFrame(data));
                    frameHasBeenDecoded = true;
                }
                // try to decode AfsReadExceptionLogV1Cm3ExceptionRecordFrame (section 32)
                if (!frameHasBeenDecoded && data.Count >= recordSize &&
                    ((IReadOnlyList<byte>)data).GetUInt16(0) == 32)
                {
                    // Catch-all for section-32 records that none of the checks above took.
                    frames.Add(new AfsReadExceptionLogV1Cm3ExceptionRecordFrame(data));
                    frameHasBeenDecoded = true;
                }
                // try to decode AfsReadExceptionLogV1GeneralRecordFrame (section 0)
                if (!frameHasBeenDecoded && data.Count >= recordSize &&
                    ((IReadOnlyList<byte>)data).GetUInt16(0) == 0)
                {
                    // Catch-all for section-0 records other than the bootloader double exception.
                    frames.Add(new AfsReadExceptionLogV1GeneralRecordFrame(data));
                    frameHasBeenDecoded = true;
                }
                // try to decode default data possibly but not necessarily adapted by section attribute
                if (!frameHasBeenDecoded && data.Count >= recordSize)
                {
                    // Records from any other section, for example section 8, become default
                    // frames, so a full-length record never reaches the exception below.
                    frames.Add(new AfsReadExceptionLogV1DefaultRecordFrame(data));
                    frameHasBeenDecoded = true;
                }
                // Reached only when the record slice is shorter than recordSize, because every
                // full-length record has matched by this point.
                if (!frameHasBeenDecoded)
                {
                    throw new PiccoloProtocolCommandException("Couldn't decode AfsReadExceptionLogV1 frame");
                }
            }

            // Bytes after the last record belong to whatever follows this reply. If the buffer
            // ends exactly at 6 + recordsRead * recordSize, the shared empty array is returned.
            remainingBytes = bytes.Count > (6 + recordsRead * recordSize)
                ? bytes.Skip(6 + recordsRead * recordSize)
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (
                recordsRead: recordsRead,
                recordSize: recordSize,
                major: major,
                minor: minor,
                responseBytes: responseBytes,
                frames: frames
            );
        }

        public override string ToString()
        {
            var str = new StringBuilder("AfsReadExceptionLogV1BaseResponse(");

            str.Append($"RecordsRead: {RecordsRead}");
            str.Append($", RecordSize: {RecordSize}");
            str.Append($", Major: {Major}");
            str.Append($", Minor: {Minor}");
            str.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            // When frames exist, each is written on its own line after the header fields. With
            // none, a fixed "Frames [0]" marker keeps the output on one line.
            if (Frames.Count > 0)
            {
                str.AppendLine($", Frames [{Frames.Count}]:");
                for (var ii = 0; ii < Frames.Count; ii++)
                {
                    var frame = Frames[ii];
                    str.AppendLine(frame.ToString());
                }
            }
            else
            {
                str.Append($", Frames [0]");
            }
            str.Append(")");
            return str.ToString();
        }

        /// <summary>
        /// Produces the same text as ToString() when includeFrames is true. When false, the frames
        /// section, including its count, is left out entirely.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var str = new StringBuilder("AfsReadExceptionLogV1BaseResponse(");

            str.Append($"RecordsRead: {RecordsRead}");
            str.Append($", RecordSize: {RecordSize}");
            str.Append($", Major: {Major}");
            str.Append($", Minor: {Minor}");
            str.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            if (includeFrames)
            {
                if (Frames.Count > 0)
                {
                    str.AppendLine($", Frames [{Frames.Count}]:");
                    for (var ii = 0; ii < Frames.Count; ii++)
                    {
                        var frame = Frames[ii];
                        str.AppendLine(frame.ToString());
                    }
                }
                else
                {
                    str.Append($", Frames [0]");
                }
            }
            str.Append(")");
            return str.ToString();
        }

        /// <summary>
        /// Returns the segment trimmed in the constructor, which covers only the header and the
        /// records.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

}
