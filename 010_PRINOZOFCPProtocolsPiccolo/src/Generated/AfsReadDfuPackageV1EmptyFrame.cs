/*
 * Represents the 18-byte frame whose leading control byte is 0 and which has no other fields.
 * ToBytes builds such a frame for sending. The constructor and ArrayFromBytes wrap received bytes,
 * but only after FromBytes has checked the control byte. An instance keeps the caller's segment
 * rather than a copy, so GetBytes returns the buffer as it was given. The As… methods let a caller
 * that holds a frame through an interface pick out the matching kind: they return this for the
 * empty and empty-base views and null for every other kind.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsReadDfuPackageV1EmptyFrame : IAfsReadDfuPackageV1EmptyFrame
    {
        /// <summary>
        /// Fixed length of every frame of this kind. ToBytes pads up to this length and
        /// ArrayFromBytes slices the input by it.
        /// </summary>
        private const int PacketSize = 18;
        /// <summary>
        /// View over the caller's array, not a copy. It is assigned only after FromBytes has
        /// accepted the bytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// Validation runs before anything is stored. A segment whose first byte isn't 0 throws
        /// PiccoloProtocolCommandException, so no instance is created.
        /// </summary>
        public AfsReadDfuPackageV1EmptyFrame(ArraySegment<byte> rawBytes)
        {
            FromBytes(rawBytes);
            _rawBytes = rawBytes;
        }
        /// <summary>
        /// Nothing ever assigns this property, so it holds the default value of DfuControlParcelsV1
        /// on every instance.
        /// </summary>
        public DfuControlParcelsV1 ControlByte { get; }

        /// <summary>
        /// Writes the control byte 0 as a single byte, then pads with zeros up to PacketSize. The
        /// result is 18 zero bytes in all.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(IntExtensions.ToBigEndianBytes(0, 1));
            // Only 1 byte has been written at this point, so 17 zero bytes are appended.
            if (bytes.Count < PacketSize) bytes.AddRange(new byte[PacketSize - bytes.Count]);
            return bytes;
        }
        /// <summary>
        /// Checks only the control byte at the start of the segment. Bytes 1 to 17 are never read,
        /// so any content there is accepted.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes)
        {
            if (bytes.Array[bytes.Offset] != 0)
                throw new PiccoloProtocolCommandException("Unexpected controlByte value", null);
        }
        public static IAfsReadDfuPackageV1EmptyFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Integer division drops a trailing partial frame. For example, 40 bytes give 2 frames
            // and the last 4 bytes are ignored.
            var results = new AfsReadDfuPackageV1EmptyFrame[bytes.Count / PacketSize];
            var resultsIndex = 0;
            for (var i = 0; i < bytes.Count; i += PacketSize)
            {
                // Stops at the short remainder so it is neither sliced nor counted.
                if (bytes.Count - i < PacketSize) break;
                // Each frame wraps a slice of the same underlying array. If any slice has a bad
                // control byte, the constructor throws and no array is returned.
                results[resultsIndex++] = new AfsReadDfuPackageV1EmptyFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, PacketSize));
            }
            return results;
        }

        /// <summary>
        /// Only ControlByte is compared, and it is the same on every instance. Any two empty frames
        /// are therefore equal, whatever bytes they came from.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadDfuPackageV1EmptyFrame o)) return false;
            return Equals(ControlByte, o.ControlByte);
        }

        /// <summary>
        /// Starts from 0 and XORs in the control byte's hash times 397. The unchecked block lets
        /// the multiplication wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var result = 0;
                result = result ^ (ControlByte.GetHashCode() * 397);
                return result;
            }
        }

        public override string ToString()
        {
            var result = new StringBuilder("AfsReadDfuPackageV1EmptyFrame(");
            result.Append($"ControlByte: {ControlByte}");
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Returns the stored segment itself, so later writes to the caller's array show through.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// This method and AsEmptyBaseFrame are the only views that return this. All the others
        /// return null, so a caller tests the result for null instead of casting.
        /// </summary>
        public IAfsReadDfuPackageV1EmptyFrame AsEmptyFrame()
        {
            return this;
        }
        /// <summary>
        /// Returns null because this object is not a begin-file frame. The same holds for each
        /// non-empty kind that follows.
        /// </summary>
        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BookmarkFrame AsBookmarkFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1DfuPackageFrame AsDfuPackageFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame()
        {
            return null;
        }
        /// <summary>
        /// Base-frame counterpart of AsEmptyFrame; it also returns this.
        /// </summary>
        public IAfsReadDfuPackageV1EmptyBaseFrame AsEmptyBaseFrame()
        {
            return this;
        }
        public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BeginScriptPackageBaseFrame AsBeginScriptPackageBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1BookmarkBaseFrame AsBookmarkBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1DfuPackageBaseFrame AsDfuPackageBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndFileBaseFrame AsEndFileBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndImagePackageBaseFrame AsEndImagePackageBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndNvmBlockBaseFrame AsEndNvmBlockBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame AsEndNvmBlockCopyBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndNvmBlockDiffBaseFrame AsEndNvmBlockDiffBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndScriptBaseFrame AsEndScriptBaseFrame()
        {
            return null;
        }
        public IAfsReadDfuPackageV1EndScriptPackageBaseFrame AsEndScriptPackageBaseFrame()
        {
            return null;
        }
    }
}
