/*
 * Handles the log-file variant of the 3-byte directory entry, in which the 2-byte id is read as a
 * LogFileIds value and the type byte must be the Log type. Construction parses the slice with
 * FromBytes and keeps it for GetBytes, and ArrayFromBytes splits a buffer into such entries. The
 * As* accessors return this object for the log-file views and null for the generic ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadDirectoryV1LogFileFrame : IAfsReadDirectoryV1LogFileFrame
    {
        readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Set to Log rather than decoded; FromBytes already rejects any other type byte, so the
        /// field and the bytes agree.
        /// </summary>
        public FileTypeIds FileTypeId { get; } = FileTypeIds.Log;
        public LogFileIds FileId { get; }

        public AfsReadDirectoryV1LogFileFrame(ArraySegment<byte> rawBytes)
        {
            var innerData = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            FileId = innerData;
        }

        public static IReadOnlyList<byte> ToBytes(
            LogFileIds fileId)
        {
            var bytes = new List<byte>();
            // fileId
            bytes.AddRange(((int)fileId).ToBigEndianBytes(2));
            // fileTypeId
            bytes.AddRange(((int)FileTypeIds.Log).ToBigEndianBytes(1));
            // add reserved bytes to make total 3 bytes.
            if (bytes.Count < 3)
            {
                bytes.AddRange(new byte[3 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Throws PiccoloProtocolCommandException when byte 2 is not the Log type. The id is cast
        /// to LogFileIds without checking that it names a defined member.
        /// </summary>
        public static LogFileIds FromBytes(ArraySegment<byte> bytes)
        {
            var fileId = ((IReadOnlyList<byte>)bytes).GetUInt16(0);
            if (bytes.Array[bytes.Offset + 2] != (int)FileTypeIds.Log)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            }

            return (LogFileIds)fileId;
        }

        /// <summary>
        /// Every complete 3-byte group becomes an entry and a shorter tail is ignored. A single
        /// group with a non-Log type byte makes the whole call throw, and no partial result is
        /// returned.
        /// </summary>
        public static IAfsReadDirectoryV1LogFileFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var results = new AfsReadDirectoryV1LogFileFrame[bytes.Count / 3];
            var resultCounter = 0;
            var i = 0;
            for (; i < bytes.Count; i += 3)
            {
                if (bytes.Count - i < 3)
                {
                    break;
                }
                var slice = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 3);
                results[resultCounter++] = new AfsReadDirectoryV1LogFileFrame(slice);
            }
            return results;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var data = obj as AfsReadDirectoryV1LogFileFrame;

            if (data == null) return false;

            return Equals(FileId, data.FileId)
                   && Equals(FileTypeId, data.FileTypeId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
				
                hash = hash ^ (FileId.GetHashCode() * 397);
				
                hash = hash ^ (FileTypeId.GetHashCode() * 397);
				
                return hash;
            }
        }

        public override string ToString()
        {
            var str = new StringBuilder("AfsReadDirectoryV1LogFileFrame(");

            str.Append($"FileId: {FileId}");
            str.Append($", FileTypeId: {FileTypeId}");
            str.Append(")");
            return str.ToString();
        }

        /// <summary>
        /// Returns the original slice as received, which shares the caller's array.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public IAfsReadDirectoryV1LogFileFrame AsLogFileFrame() => this;

        public IAfsReadDirectoryV1GenericFileFrame AsGenericFileFrame() => null;

        public IAfsReadDirectoryV1LogFileBaseFrame AsLogFileBaseFrame() => this;

        public IAfsReadDirectoryV1GenericFileBaseFrame AsGenericFileBaseFrame() => null;
    }

}
