/*
 * Represents a directory entry whose type byte is Log. It reads the same three-byte layout as the
 * default entry but exposes the 16-bit id as a LogFileIds value. Parsing throws when the third
 * byte is not Log, so a constructed instance always holds a Log entry, and FileTypeId is fixed to
 * Log rather than read back. ArrayFromBytes splits a body into three-byte entries and therefore
 * throws at the first entry of another type. The As methods return this for the log views and null
 * for the default views.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of a frame in the AfsGetDirectoryV1 Response
    /// </summary>
    internal class AfsGetDirectoryV1LogFrame : IAfsGetDirectoryV1LogFrame
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Set by the initializer, not from the bytes; FromBytes has already checked that the byte
        /// equals Log.
        /// </summary>
        public FileTypeIds FileTypeId { get; } = FileTypeIds.Log;

        public AfsGetDirectoryV1LogFrame(ArraySegment<byte> rawBytes)
        {
            var values = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            FileId = values;
        }

        public LogFileIds FileId { get; }

        public static IReadOnlyList<byte> ToBytes(LogFileIds fileId)
        {
            var bytes = new List<byte>();
            // The enum goes through int and is written as two big-endian bytes, which matches the
            // GetUInt16 read in FromBytes.
            bytes.AddRange(((int) fileId).ToBigEndianBytes(2));
            bytes.AddRange(((int) FileTypeIds.Log).ToBigEndianBytes(1));

            if (bytes.Count < 3) bytes.AddRange(new byte[3 - bytes.Count]);

            return bytes;
        }

        public static LogFileIds FromBytes(ArraySegment<byte> bytes)
        {
            var fileId = bytes.GetUInt16(0, isBigEndian: true);

            // A default-typed entry passed here raises PiccoloProtocolCommandException rather than
            // being misread as a log id.
            if (bytes.Array[bytes.Offset + 2] != (byte) FileTypeIds.Log) throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");

            return (LogFileIds)fileId;
        }
        
        public static IAfsGetDirectoryV1LogFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // As in the default frame, a partial trailing entry is skipped: 7 bytes give 2
            // entries, read from offsets 0 and 3.
            var values = new AfsGetDirectoryV1LogFrame[bytes.Count / 3];

            var index = 0;
            for (var i = 0; i < bytes.Count; i += 3)
            {
                if (bytes.Count - i < 3) break;
                var frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 3);
                values[index++] = new AfsGetDirectoryV1LogFrame(frameBytes);
            }

            return values;
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsGetDirectoryV1LogFrame other)) return false;
            // Equality and the hash use only FileId and FileTypeId, so two frames over different
            // arrays that hold the same three bytes compare equal.
            return Equals(FileId, other.FileId) && Equals(FileTypeId, other.FileTypeId);
        }
        
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                hashCode ^= FileId.GetHashCode() * 397;
                hashCode ^= FileTypeId.GetHashCode() * 397;
                return hashCode;
            }
        }
        
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder("AfsGetDirectoryV1LogFrame(");
            sb.Append($"FileId: {FileId}");
            sb.Append($", FileTypeId: {FileTypeId}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// This frame is an instance of AfsGetDirectoryV1LogFrame
        /// </summary>
        public IAfsGetDirectoryV1LogFrame AsLogFrame()
        {
            return this;
        }

        /// <summary>
        /// This frame is an instance of AfsGetDirectoryV1DefaultFrame
        /// </summary>
        public IAfsGetDirectoryV1DefaultFrame AsDefaultFrame()
        {
            return null;
        }

        /// <summary>
        /// This frame is an instance of AfsGetDirectoryV1LogFrame
        /// </summary>
        public IAfsGetDirectoryV1LogBaseFrame AsLogBaseFrame()
        {
            return this;
        }

        /// <summary>
        /// This frame is an instance of AfsGetDirectoryV1DefaultBaseFrame
        /// </summary>
        public IAfsGetDirectoryV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return null;
        }
    }
}
