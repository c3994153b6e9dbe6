/*
 * Decodes and encodes the 18-byte frame that carries 16 bytes of package parcel data followed by a
 * 2-byte Crc. Unlike the bookmark frame, it has no leading control byte. FromBytes takes the first
 * 16 bytes as parcel data and the next 2 as Crc without checking any fixed value, so any 18-byte
 * segment decodes. The constructor keeps the raw segment for GetBytes, ToBytes writes the same
 * layout from values, and ArrayFromBytes splits a buffer into consecutive frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AfsReadDfuPackageV1DfuPackageFrame : IAfsReadDfuPackageV1DfuPackageFrame
    {
        /// <summary>
        /// This is a view over the caller's array rather than a copy, so GetBytes reflects later
        /// writes to that array. ParcelData is a separate array filled by FromBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// FromBytes runs before any property is set, so a parcel range shorter than 16 bytes
        /// throws there. The exact-16 check after it then guards ParcelData itself.
        /// </summary>
        public AfsReadDfuPackageV1DfuPackageFrame(ArraySegment<byte> rawBytes)
        {
            var (parcelData, crc) = FromBytes(rawBytes);
            _rawBytes = rawBytes;

            ParcelData = parcelData;
            Crc = crc;
            if (ParcelData.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(ParcelData), System.FormattableString.Invariant($"Invalid data length of '{ParcelData.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
        }

        public IReadOnlyList<byte> ParcelData { get; }

        public ushort Crc { get; }

        /// <summary>
        /// Output is the 16 parcel bytes followed by crc as 2 big-endian bytes, 16 + 2 = 18 bytes,
        /// the frame size ArrayFromBytes steps by. Parcel data of any other length throws. The
        /// result is a new list, not the segment a decoded frame keeps for GetBytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> parcelData, ushort crc)
        {
            var bytes = new List<byte>();

            if (parcelData.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(parcelData), System.FormattableString.Invariant($"Invalid data length of '{parcelData.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }
            bytes.AddRange(parcelData);

            if (parcelData.Count < 1)
            {
                // Add bytes to meet the required amount of bytes
                var valuesToAdd = Enumerable.Repeat((byte)0x00, 1 - parcelData.Count * 16).ToArray();
                bytes.AddRange(valuesToAdd);
            }

            bytes.AddRange(crc.ToBigEndianBytes(2));
            if (bytes.Count < 18)
            {
                // Add bytes to meet the required amount of bytes
                var valuesToAdd = Enumerable.Repeat((byte)0x00, 18 - bytes.Count).ToArray();
                bytes.AddRange(valuesToAdd);
            }

            return bytes;
        }

        /// <summary>
        /// Reads from the segment's Offset: parcel data from 0 up to 16 and Crc at 16. The Crc is
        /// returned as read; nothing here compares it with the parcel bytes.
        /// </summary>
        public static (IReadOnlyList<byte> parcelData, ushort crc) FromBytes(ArraySegment<byte> bytes)
        {
            var parcelData = bytes.TakeRange(0, 16).ToArray();
            if (parcelData.Length < 16)
            {
                throw new ArgumentOutOfRangeException(nameof(parcelData), System.FormattableString.Invariant($"Bytes count is less than expected array length 16."));
            }

            var crc = bytes.GetUInt16(16);

            return (parcelData, crc);
        }

        /// <summary>
        /// Allocates bytes.Count / 18 entries and ignores a trailing remainder shorter than a
        /// frame. For example, 36 bytes give 2 frames, and 50 bytes also give 2 frames with 14
        /// bytes unused. Each frame is a segment over the same backing array at Offset plus a
        /// multiple of 18.
        /// </summary>
        public static IAfsReadDfuPackageV1DfuPackageFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var frameSize = 18;
            var listToReturn = new AfsReadDfuPackageV1DfuPackageFrame[bytes.Count / frameSize];
            var index = 0;
            for (var offset = 0; offset < bytes.Count; offset += frameSize)
            {
                if (bytes.Count - offset < frameSize)
                {
                    break;
                }

                listToReturn[index++] = new AfsReadDfuPackageV1DfuPackageFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, frameSize));
            }

            return listToReturn;
        }

        /// <summary>
        /// Matches only instances of this exact class, so a frame of another kind built over the
        /// same raw bytes is never equal to this one.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            if (!(obj is AfsReadDfuPackageV1DfuPackageFrame other))
            {
                return false;
            }

            // ParcelData is compared byte for byte.
            return (ParcelData.SequenceEqual(other.ParcelData)) && 
                   (object.Equals(Crc, other.Crc));
        }

        /// <summary>
        /// Each field hash is multiplied by 397 and the results are XORed. Any field added to
        /// Equals needs adding here too, so that equal frames keep hashing alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ 
                   EnumerableExtensions.GetHashCode<byte>(ParcelData) * 397 ^ 
                   Crc.GetHashCode() * 397;
        }

        public override string ToString()
        {
            var builder = new StringBuilder("AfsReadDfuPackageV1DfuPackageFrame(");
            builder.Append(string.Format("ParcelData: [{0}] {1}", ParcelData.Count, ParcelData.ToHexString(" ")));
            builder.Append(string.Format(", Crc: {0}", Crc));
            builder.Append(")");

            return builder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Only AsDfuPackageFrame and AsDfuPackageBaseFrame return this instance. Every other As
        /// method returns null, which is how a caller holding the shared frame interface tells this
        /// kind apart.
        /// </summary>
        public IAfsReadDfuPackageV1DfuPackageFrame AsDfuPackageFrame() => this;

        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame() => null;

        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame() => null;

        public IAfsReadDfuPackageV1BookmarkFrame AsBookmarkFrame() => null;
        public IAfsReadDfuPackageV1EmptyFrame AsEmptyFrame() => null;
        public IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame() => null;

        public IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame() => null;

        public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame() => null;

        public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame() => null;

        public IAfsReadDfuPackageV1DfuPackageBaseFrame AsDfuPackageBaseFrame() => this;

        public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame() => null;

        public IAfsReadDfuPackageV1BeginScriptPackageBaseFrame AsBeginScriptPackageBaseFrame() => null;

        public IAfsReadDfuPackageV1BookmarkBaseFrame AsBookmarkBaseFrame() => null;
        public IAfsReadDfuPackageV1EmptyBaseFrame AsEmptyBaseFrame() => null;
        public IAfsReadDfuPackageV1EndFileBaseFrame AsEndFileBaseFrame() => null;

        public IAfsReadDfuPackageV1EndImagePackageBaseFrame AsEndImagePackageBaseFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockBaseFrame AsEndNvmBlockBaseFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame AsEndNvmBlockCopyBaseFrame() => null;

        public IAfsReadDfuPackageV1EndNvmBlockDiffBaseFrame AsEndNvmBlockDiffBaseFrame() => null;

        public IAfsReadDfuPackageV1EndScriptBaseFrame AsEndScriptBaseFrame() => null;

        public IAfsReadDfuPackageV1EndScriptPackageBaseFrame AsEndScriptPackageBaseFrame() => null;
    }
}
