/*
 * Decodes a wireless performance log read response: a 6-byte header followed by a run of
 * fixed-size records. The header holds the record count, the record size, major version 3 or 4 and
 * minor 0. Each record goes to one of four frame classes, chosen by the major version and by byte
 * 4 of the record, whose low six bits must equal the major and whose top two bits give the record
 * type. The constructor runs FromBytes, stores the header values and frames, and keeps as raw
 * bytes only the part that was consumed, while ToBytes writes the stored response bytes back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{

    internal class AfsReadWirelessPerformanceLogV1BaseResponse : IAfsReadWirelessPerformanceLogV1BaseResponse
    {
        /// <summary>
        /// Holds only the header and records consumed, not any bytes that followed them.
        /// </summary>
        private readonly ArraySegment<Byte> _rawBytes;
        public AfsReadWirelessPerformanceLogV1BaseResponse(ArraySegment<Byte> rawBytes, out ArraySegment<Byte> remainingBytes)
        {
            var values = FromBytes(rawBytes, out remainingBytes);
            // remainingBytes is a slice of the same array that starts after the records, so its
            // offset minus the input offset is the consumed length. For example, an input offset
            // of 10 and a remaining offset of 56 keep 46 bytes; with nothing left over, the whole
            // input was consumed.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            this.RecordsRead = values.recordsRead;
            this.RecordSize = values.recordSize;
            this.Major = values.major;
            this.ResponseBytes = values.responseBytes;
            this.RecordsRead.ThrowIfOutOfBounds(nameof(this.RecordsRead), (UInt16)0, UInt16.MaxValue);
            this.RecordSize.ThrowIfOutOfBounds(nameof(this.RecordSize), (UInt16)0, UInt16.MaxValue);
            this.Frames = values.frames;
        }
        public UInt16 RecordsRead { get; }
        public UInt16 RecordSize { get; }
        public Byte Major { get; }

        /// <summary>
        /// The only minor version that FromBytes accepts.
        /// </summary>
        public static Byte Minor { get; } = 0x00;
        /// <summary>
        /// The header plus all record bytes, 6 + RecordsRead * RecordSize long.
        /// </summary>
        public IReadOnlyList<Byte> ResponseBytes { get; }
        public IReadOnlyList<IAfsReadWirelessPerformanceLogV1BaseFrame> Frames { get; }

        /// <summary>
        /// Returns a copy of the given response bytes unchanged, without rebuilding the header from
        /// separate values.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(IReadOnlyList<Byte> responseBytes)
        {
            var bytes = new List<Byte>();
            bytes.AddRange(responseBytes);
            return bytes;
        }

        /// <summary>
        /// For example, recordsRead 2 and recordSize 20 place records at offsets 6 and 26 and leave
        /// remainingBytes starting at offset 46.
        /// </summary>
        public static (UInt16 recordsRead, UInt16 recordSize, Byte major, IReadOnlyList<Byte> responseBytes, IReadOnlyList<IAfsReadWirelessPerformanceLogV1BaseFrame> frames) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            UInt16 recordsRead = bytes.GetUInt16(0, true);
            
            UInt16 recordSize = bytes.GetUInt16(2, true);
            
            Byte major = bytes.Array[bytes.Offset + 4];
            if ((major != 0x03) && (major != 0x04)) throw new PiccoloProtocolCommandException("Unexpected major value");
            
            Byte minor = bytes.Array[bytes.Offset + 5];
            if (minor != AfsReadWirelessPerformanceLogV1BaseResponse.Minor) throw new PiccoloProtocolCommandException("Unexpected minor value");
            
            // Copy of the header and records, kept for ResponseBytes and ToBytes.
            Byte[] responseBytes = bytes.TakeRange(0, (6 + (recordsRead * recordSize))).ToArray();
            var frames = new List<IAfsReadWirelessPerformanceLogV1BaseFrame>();
            for (Int32 _idxo = 0; _idxo < recordsRead; _idxo++)
            {
                Boolean _decoded = false;
                // A record cut short by the end of the input gets fewer than recordSize bytes, so
                // none of the branches below match and the loop throws.
                var _io = bytes.Skip(6 + (_idxo * recordSize)).Take(recordSize);
                // Branches are tried in order, and the first match sets _decoded. For example, a
                // record byte 4 of 0x43 gives id 0x43 & 0x3F = 3 and type 0x43 >> 6 = 1.
                if (major == 0x03 && minor == 0x00 && _io.Count >= recordSize)
                {
                    var _ido = (Byte)(_io.Array[_io.Offset + 4] & 0b111111);
                    var _rt = (WirelessPerformanceLogRecordTypes)((_io.Array[_io.Offset + 4] & 0b11000000) >> 6);
                    if (_ido == 0x03 && _rt == PRINOZO.FCP.Protocols.Piccolo.Generated.WirelessPerformanceLogRecordTypes.Periodic) { frames.Add(new AfsReadWirelessPerformanceLogV1PeriodicFrame(_io)); _decoded = true; }
                }
                if (!_decoded && major == 0x04 && minor == 0x00 && _io.Count >= recordSize)
                {
                    var _ido = (Byte)(_io.Array[_io.Offset + 4] & 0b111111);
                    var _rt = (WirelessPerformanceLogRecordTypes)((_io.Array[_io.Offset + 4] & 0b11000000) >> 6);
                    if (_ido == 0x04 && _rt == PRINOZO.FCP.Protocols.Piccolo.Generated.WirelessPerformanceLogRecordTypes.Periodic) { frames.Add(new AfsReadWirelessPerformanceLogV1PeriodicV2Frame(_io)); _decoded = true; }
                }
                if (!_decoded && major == 0x03 && minor == 0x00 && _io.Count >= recordSize)
                {
                    var _ido = (Byte)(_io.Array[_io.Offset + 4] & 0b111111);
                    var _rt = (WirelessPerformanceLogRecordTypes)((_io.Array[_io.Offset + 4] & 0b11000000) >> 6);
                    if (_ido == 0x03 && _rt == PRINOZO.FCP.Protocols.Piccolo.Generated.WirelessPerformanceLogRecordTypes.Startup) { frames.Add(new AfsReadWirelessPerformanceLogV1StartupFrame(_io)); _decoded = true; }
                }
                if (!_decoded && major == 0x04 && minor == 0x00 && _io.Count >= recordSize)
                {
                    var _ido = (Byte)(_io.Array[_io.Offset + 4] & 0b111111);
                    var _rt = (WirelessPerformanceLogRecordTypes)((_io.Array[_io.Offset + 4] & 0b11000000) >> 6);
                    if (_ido == 0x04 && _rt == PRINOZO.FCP.Protocols.Piccolo.Generated.WirelessPerformanceLogRecordTypes.Startup) { frames.Add(new AfsReadWirelessPerformanceLogV1StartupV2Frame(_io)); _decoded = true; }
                }
                // Any record that matches no branch fails the whole response, so no partial frame
                // list is returned.
                if (!_decoded) throw new PiccoloProtocolCommandException($"Couldn't decode AfsReadWirelessPerformanceLogV1 frame : major == {major}, minor == {minor}");
            }

            remainingBytes = bytes.Count > 6 + recordsRead * recordSize ? bytes.Skip(6 + recordsRead * recordSize) : PiccoloProtocolExtensions.EmptyByteArray;
            return (recordsRead, recordSize, major, responseBytes, frames);
        }
        
        /// <summary>
        /// After the header values, the frames are written one per line.
        /// </summary>
        public override String ToString()
        {
            var retVal = new StringBuilder("AfsReadWirelessPerformanceLogV1BaseResponse(");
            retVal.Append($"RecordsRead: {RecordsRead}");
            retVal.Append($", RecordSize: {RecordSize}");
            retVal.Append($", Major: {Major}");
            retVal.Append($", Minor: {Minor}");
            retVal.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            if (Frames.Count > 0)
            {
                retVal.AppendLine($", Frames [{Frames.Count}]:");
                for(Int32 i = 0; i < Frames.Count; i++) retVal.AppendLine(Frames[i].ToString());
            }
            else retVal.Append($", Frames [0]");
            retVal.Append(")");
            return retVal.ToString();
        }
    
        /// <summary>
        /// Gives the same text as ToString, except that the frame list is left out when
        /// includeFrames is false.
        /// </summary>
        public String ToString(Boolean includeFrames)
        {
            var retVal = new StringBuilder("AfsReadWirelessPerformanceLogV1BaseResponse(");
            retVal.Append($"RecordsRead: {RecordsRead}");
            retVal.Append($", RecordSize: {RecordSize}");
            retVal.Append($", Major: {Major}");
            retVal.Append($", Minor: {Minor}");
            retVal.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            if (includeFrames) {
            if (Frames.Count > 0)
            {
                retVal.AppendLine($", Frames [{Frames.Count}]:");
                for(Int32 i = 0; i < Frames.Count; i++) retVal.AppendLine(Frames[i].ToString());
            }
            else retVal.Append($", Frames [0]");
            }
            retVal.Append(")");
            return retVal.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<Byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}
