/*
 * Decodes and encodes one 3-byte directory entry whose file id is a plain ushort: 2 bytes of file
 * id followed by 1 byte of file type. The constructor parses a slice with FromBytes and keeps the
 * slice for GetBytes, and ArrayFromBytes cuts a longer buffer into such slices. The As* accessors
 * let callers tell this kind of entry from the log-file kind without casting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadDirectoryV1GenericFileFrame : IAfsReadDirectoryV1GenericFileFrame
    {
        readonly ArraySegment<byte> _rawBytes;

        public ushort FileId { get; }
        public FileTypeIds FileTypeId { get; }

        public AfsReadDirectoryV1GenericFileFrame(ArraySegment<byte> rawBytes)
        {
            // The type byte is cast to FileTypeIds without any check, so every value is accepted
            // here, unlike in the log-file frame.
            var innerData = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            FileId = innerData.fileId;
            FileTypeId = innerData.fileTypeId;

            FileId.ThrowIfOutOfBounds("FileId", min: 0, max: 65535);
        }

        public static IReadOnlyList<byte> ToBytes(
            ushort fileId,
            FileTypeIds fileTypeId)
        {
            var bytes = new List<byte>();
            // fileId
            bytes.AddRange(fileId.ToBigEndianBytes(2));
            // fileTypeId
            bytes.AddRange(((int)fileTypeId).ToBigEndianBytes(1));
            // add reserved bytes to make total 3 bytes.
            if (bytes.Count < 3)
            {
                bytes.AddRange(new byte[3 - bytes.Count]);
            }
            return bytes;
        }

        public static (ushort fileId, FileTypeIds fileTypeId) FromBytes(ArraySegment<byte> bytes)
        {
            var fileId = ((IReadOnlyList<byte>)bytes).GetUInt16(0);
            var fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset + 2];

            return (
                fileId: fileId,
                fileTypeId: fileTypeId);
        }

        /// <summary>
        /// The array has one slot per whole 3-byte group and a trailing partial group is skipped.
        /// For example, 10 bytes give 3 entries with the last byte ignored, and an empty buffer
        /// gives an empty array. The slices share the caller's array.
        /// </summary>
        public static IAfsReadDirectoryV1GenericFileFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var results = new AfsReadDirectoryV1GenericFileFrame[bytes.Count / 3];
            var resultCounter = 0;
            var i = 0;
            for (; i < bytes.Count; i += 3)
            {
                if (bytes.Count - i < 3)
                {
                    break;
                }
                var slice = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 3);
                results[resultCounter++] = new AfsReadDirectoryV1GenericFileFrame(slice);
            }
            return results;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var data = obj as AfsReadDirectoryV1GenericFileFrame;

            if (data == null) return false;

            // Only the decoded fields count, so two frames read from different buffers are equal
            // when their id and type match.
            return Equals(FileId, data.FileId)
                   && Equals(FileTypeId, data.FileTypeId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
				
                // Both fields are multiplied by the same 397 and XORed; this stays consistent with
                // Equals because it uses the same two fields.
                hash = hash ^ (FileId.GetHashCode() * 397);
				
                hash = hash ^ (FileTypeId.GetHashCode() * 397);
				
                return hash;
            }
        }

        public override string ToString()
        {
            var str = new StringBuilder("AfsReadDirectoryV1GenericFileFrame(");

            str.Append($"FileId: {FileId}");
            str.Append($", FileTypeId: {FileTypeId}");
            str.Append(")");
            return str.ToString();
        }

        /// <summary>
        /// Returns the slice given to the constructor rather than a fresh encoding, so it shows any
        /// later change to the underlying array.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public IAfsReadDirectoryV1GenericFileFrame AsGenericFileFrame() => this;

        /// <summary>
        /// Null signals that this entry is not a log-file entry; the log-file frame mirrors this
        /// with the opposite nulls.
        /// </summary>
        public IAfsReadDirectoryV1LogFileFrame AsLogFileFrame() => null;

        public IAfsReadDirectoryV1GenericFileBaseFrame AsGenericFileBaseFrame() => this;

        public IAfsReadDirectoryV1LogFileBaseFrame AsLogFileBaseFrame() => null;
    }

}
