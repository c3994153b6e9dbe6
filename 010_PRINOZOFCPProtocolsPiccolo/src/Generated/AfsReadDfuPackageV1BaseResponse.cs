/*
 * Decodes a DFU package read response: a three-byte length, then that many payload bytes cut into
 * 18-byte frames, each turned into a typed frame object chosen by its first byte. FromBytes does
 * the parsing and returns the length, a copy of header plus payload, and the frames. The
 * constructor keeps the length and frames, stores the input as ResponseBytes and trims _rawBytes
 * to the bytes this message consumed. ToString and ToString(Boolean) format the same fields, the
 * latter optionally leaving out the frames.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;
using System.Linq;
// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadDfuPackageV1BaseResponse : IAfsReadDfuPackageV1BaseResponse
    {
        public AfsReadDfuPackageV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var result = FromBytes(rawBytes, out remainingBytes);
            // The offset gap between the input and the remainder is the consumed byte count, so
            // bytes belonging to whatever follows this message stay out of GetBytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            // ResponseBytes is the input segment as passed in, including any bytes after this
            // message; the copy that FromBytes returns is not used here.
            ResponseBytes = rawBytes;
            Frames = result.DfuPackage;
            LengthRead = result.Length;
        }

        private readonly ArraySegment<byte> _rawBytes;

        public UInt32 LengthRead { get; }

        public IReadOnlyList<byte> ResponseBytes { get; }

        public IReadOnlyList<IAfsReadDfuPackageV1BaseFrame> Frames { get; }

        /// <summary>
        /// Copies the given bytes verbatim with no length header added, so the caller supplies the
        /// complete encoded response.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var values = new List<byte>();
            values.AddRange(responseBytes);
            return values;
        }

        public static (UInt32 Length, IReadOnlyList<byte> ResponseBytes, IReadOnlyList<IAfsReadDfuPackageV1BaseFrame> DfuPackage) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)            
        {
            var length = PiccoloProtocolExtensions.GetUInt24((IReadOnlyList<byte>)bytes, 0, true);
            // A buffer holding fewer than length bytes throws before any frame is decoded.
            if (bytes.Count < length)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsReadDfuPackageV1");
            }
            // A separate array of the first length + 3 bytes, header included, returned as the
            // tuple's ResponseBytes.
            var responseBytes = PiccoloProtocolExtensions.TakeRange((IEnumerable<byte>)bytes, 0, (Int32)length + 3).ToArray();
            var dfuPackage = new List<IAfsReadDfuPackageV1BaseFrame>();
            // Only whole frames are decoded. With length 40 the loop runs twice, over bytes 3-20
            // and 21-38, and the last four payload bytes are never decoded.
            for (var i = 0; i < (Int32)(length / 18); ++i)
            {
                var frameBytes = bytes.Skip(3 + (i * 18)).Take(18);
                var decoding_succeeded = false;
                // Each check runs only if no earlier one matched, so the first byte picks exactly
                // one frame type. 24 (0x18) selects the BeginFile frame, whose own parser requires
                // that byte.
                if (frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 24)
                { dfuPackage.Add(new AfsReadDfuPackageV1BeginFileFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 14)
                { dfuPackage.Add(new AfsReadDfuPackageV1EndNvmBlockDiffFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 13)
                { dfuPackage.Add(new AfsReadDfuPackageV1EndNvmBlockCopyFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 5)
                { dfuPackage.Add(new AfsReadDfuPackageV1EndNvmBlockFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 2)
                { dfuPackage.Add(new AfsReadDfuPackageV1EndImagePackageFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 29)
                { dfuPackage.Add(new AfsReadDfuPackageV1EndFileFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 0)
                { dfuPackage.Add(new AfsReadDfuPackageV1EmptyFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 21)
                { dfuPackage.Add(new AfsReadDfuPackageV1EndScriptFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 18)
                { dfuPackage.Add(new AfsReadDfuPackageV1EndScriptPackageFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 17)
                { dfuPackage.Add(new AfsReadDfuPackageV1BeginScriptPackageFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 19)
                { dfuPackage.Add(new AfsReadDfuPackageV1BeginScriptFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 9)
                { dfuPackage.Add(new AfsReadDfuPackageV1BeginNvmBlockDiffFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 8)
                { dfuPackage.Add(new AfsReadDfuPackageV1BeginNvmBlockCopyFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 3)
                { dfuPackage.Add(new AfsReadDfuPackageV1BeginNvmBlockFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 1)
                { dfuPackage.Add(new AfsReadDfuPackageV1BeginImagePackageFrame(frameBytes)); decoding_succeeded = true; }
                if (!decoding_succeeded && frameBytes.Count >= 18 && frameBytes.Array[frameBytes.Offset] == 15)
                { dfuPackage.Add(new AfsReadDfuPackageV1BookmarkFrame(frameBytes)); decoding_succeeded = true; }
                // Any first byte not listed above falls through to the generic frame. This check
                // must stay after all the specific ones, or it would capture every frame.
                if (!decoding_succeeded && frameBytes.Count >= 18)
                { dfuPackage.Add(new AfsReadDfuPackageV1DfuPackageFrame(frameBytes)); decoding_succeeded = true; }
                // Reached only when Take returned fewer than 18 bytes, that is, when the buffer
                // ends inside a frame.
                if (!decoding_succeeded)
                {
                    throw new PiccoloProtocolCommandException("Couldn't decode AfsReadDfuPackageV1 frame");
                }
            }
            // Skips header plus payload, including any payload bytes left over after the last
            // whole frame.
            remainingBytes = bytes.Count > (Int32)(length + 3) ? bytes.Skip((Int32)length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, responseBytes, dfuPackage);
        }

        public override String ToString()
        {
            var stringBuilder = new StringBuilder("AfsReadDfuPackageV1BaseResponse(");
            stringBuilder.Append($"LengthRead: {this.LengthRead}");
            stringBuilder.Append($", ResponseBytes: [{this.ResponseBytes.Count}] {this.ResponseBytes.ToHexString(" ")}");
            // Frames go on separate lines after the header fields; an empty list prints a count of
            // zero on the same line.
            if (Frames.Count > 0)
            {
                stringBuilder.AppendLine($", Frames [{Frames.Count}]:");
                for (var i = 0; i < Frames.Count; i++)
                {
                    stringBuilder.AppendLine(Frames[i].ToString());
                }
            }
            else
            {
                stringBuilder.Append(", Frames [0]");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gives the same output as ToString when includeFrames is true; when it is false, the
        /// frame list and its count are omitted.
        /// </summary>
        public String ToString(Boolean includeFrames)
        {
            var stringBuilder = new StringBuilder("AfsReadDfuPackageV1BaseResponse(");
            stringBuilder.Append($"LengthRead: {this.LengthRead}");
            stringBuilder.Append($", ResponseBytes: [{this.ResponseBytes.Count}] {this.ResponseBytes.ToHexString(" ")}");
            if (includeFrames)
            {
                if (Frames.Count > 0)
                {
                    stringBuilder.AppendLine($", Frames [{Frames.Count}]:");
                    for (var i = 0; i < Frames.Count; i++)
                    {
                        stringBuilder.AppendLine(Frames[i].ToString());
                    }
                }
                else
                {
                    stringBuilder.Append(", Frames [0]");
                }
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => this._rawBytes;
    }
}
