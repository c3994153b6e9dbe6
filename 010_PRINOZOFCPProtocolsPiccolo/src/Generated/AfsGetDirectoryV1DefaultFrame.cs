/*
 * Represents one three-byte directory entry: a big-endian 16-bit file id followed by a one-byte
 * file type. The constructor decodes the entry and keeps the raw segment, so GetBytes returns the
 * exact bytes it received. ArrayFromBytes cuts a reply body into consecutive entries, and ToBytes
 * builds the same layout in the other direction. The As methods let a caller view an entry as a
 * log entry: AsLogFrame returns a new log frame over the same bytes only when the type byte is
 * Log. The base-frame views return either this or null.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of a frame in the AfsGetDirectoryV1 Response
    /// </summary>
    internal class AfsGetDirectoryV1DefaultFrame : IAfsGetDirectoryV1DefaultFrame
    {
        /// <summary>
        /// Stored as a view rather than a copy, so it still refers to the caller's array; GetBytes
        /// hands out this same segment.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public AfsGetDirectoryV1DefaultFrame(ArraySegment<byte> rawBytes)
        {
            var values = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            FileId = values.fileId;
            FileTypeId = values.fileTypeId;

            FileId.ThrowIfOutOfBounds(nameof(FileId), 0, ushort.MaxValue);
        }

        public ushort FileId { get; }
        public FileTypeIds FileTypeId { get; }

        public static IReadOnlyList<byte> ToBytes(ushort fileId, FileTypeIds fileTypeId)
        {
            var bytes = new List<byte>();
            bytes.AddRange(fileId.ToBigEndianBytes(2));
            bytes.AddRange(((int) fileTypeId).ToBigEndianBytes(1));

            // Pads with zeros up to the fixed entry size of 3 if the encoders produced fewer
            // bytes.
            if (bytes.Count < 3) bytes.AddRange(new byte[3 - bytes.Count]);

            return bytes;
        }

        public static (ushort fileId, FileTypeIds fileTypeId) FromBytes(ArraySegment<byte> bytes)
        {
            var fileId = bytes.GetUInt16(0, isBigEndian: true);

            // The byte at offset 2 is cast straight to the enum, with no check that it names a
            // defined member.
            var fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset + 2];


            return (fileId, fileTypeId);
        }
        
        public static IAfsGetDirectoryV1DefaultFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Sizing by integer division drops a trailing partial entry: 10 bytes give an array of
            // 3, filled from offsets 0, 3 and 6, and the break below ignores byte 9.
            var values = new AfsGetDirectoryV1DefaultFrame[bytes.Count / 3];

            var index = 0;
            for (var i = 0; i < bytes.Count; i += 3)
            {
                if (bytes.Count - i < 3) break;
                var frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 3);
                values[index++] = new AfsGetDirectoryV1DefaultFrame(frameBytes);
            }

            return values;
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsGetDirectoryV1DefaultFrame other)) return false;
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
            var sb = new System.Text.StringBuilder("AfsGetDirectoryV1DefaultFrame(");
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
        /// This frame is an instance of AfsGetDirectoryV1DefaultFrame
        /// </summary>
        public IAfsGetDirectoryV1DefaultFrame AsDefaultFrame()
        {
            return this;
        }

        /// <summary>
        /// This frame is an instance of AfsGetDirectoryV1LogFrame
        /// </summary>
        public IAfsGetDirectoryV1LogFrame AsLogFrame()
        {
            // A default frame whose type byte is Log can be reinterpreted; the log frame re-parses
            // the same segment, so its FileId becomes a LogFileIds value.
            return FileTypeId == FileTypeIds.Log ? new AfsGetDirectoryV1LogFrame(_rawBytes) : null;
        }

        /// <summary>
        /// This frame is an instance of AfsGetDirectoryV1DefaultFrame
        /// </summary>
        public IAfsGetDirectoryV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return this;
        }

        /// <summary>
        /// This frame is an instance of AfsGetDirectoryV1LogBaseFrame
        /// </summary>
        public IAfsGetDirectoryV1LogBaseFrame AsLogBaseFrame()
        {
            return null;
        }
    }
}
