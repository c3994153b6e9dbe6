/*
 * Decodes and encodes the reply to the RIC get-control-flags request. The reply is a length byte,
 * then a flags byte whose mask 2 carries InhibitKeywordCheck, then a one-byte Force value. The
 * constructor runs FromBytes over the incoming segment, keeps only the bytes this reply consumed
 * as its raw form, and returns the rest to the caller through remainingBytes. ToBytes builds the
 * same three-byte layout, so its output parses back to the same flag and force.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols;
#pragma warning disable 618

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RicGetControlFlagsV1Response : IRicGetControlFlagsV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public RicGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // _rawBytes spans from the start of rawBytes up to where remainingBytes begins, so
            // GetBytes and ToString cover only this reply. For example, five incoming bytes with a
            // length byte of 2 leave two trailing bytes, and _rawBytes keeps the first three. With
            // nothing left over, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset-rawBytes.Offset) : rawBytes;
            InhibitKeywordCheck = decoded.InhibitKeywordCheck;
            Force = decoded.Force;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Force, "Force", (byte)0, (byte)255);
        }

        public byte Length { get; }
        public bool InhibitKeywordCheck { get; }
        public byte Force { get; }

        /// <summary>
        /// Produces [2, flags, force]. For example, inhibitKeywordCheck true and force 7 give [2,
        /// 2, 7].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool inhibitKeywordCheck, byte force)
        {
            var bytes = new List<byte>();
            var Length = (byte)2;
            bytes.Add(Length);
            byte helperToBytesByte2 = 0;
            if (inhibitKeywordCheck)
                helperToBytesByte2 = (byte)(helperToBytesByte2 | 2);
            bytes.Add(helperToBytesByte2);
            bytes.AddRange(force.ToBigEndianBytes(1));
            if (bytes.Count < 1)
                bytes.AddRange(new byte[1 - bytes.Count]);
            return bytes;
        }

        public static (byte Length, bool InhibitKeywordCheck, byte Force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RicGetControlFlagsV1");
            var Length = bytes.Array[bytes.Offset];
            // The length byte counts the bytes after itself, so a length of 2 needs at least three
            // bytes in the segment, or decoding throws here.
            if ((bytes.Count) < (Length + 1))
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RicGetControlFlagsV1");
            bool helperFromBytesbool1 = false;
            // Each field falls back to false or 0 when the segment is too short to hold it. This
            // can only happen when the length byte is smaller than the full layout.
            if ((bytes.Count >= 2))
                helperFromBytesbool1 = (bytes.Array[bytes.Offset + 1] & 2)!=0;
            byte helperFromBytesbyte2 = 0;
            if ((bytes.Count >= 3))
                helperFromBytesbyte2 = bytes.Array[bytes.Offset + 2];
            // Everything beyond the first Length+1 bytes is returned as remainingBytes for the
            // caller to continue parsing.
            remainingBytes = bytes.Count > Math.Max(1, Length+1) ? bytes.Skip(Math.Max(1, Length+1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (Length, helperFromBytesbool1, helperFromBytesbyte2);
        }

        public override string ToString()
        {
            var description = new StringBuilder("RicGetControlFlagsV1Response(");
            description.Append($"Length: {Length}");
            description.Append($", InhibitKeywordCheck: {InhibitKeywordCheck}");
            description.Append($", Force: {Force}");
            description.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            description.Append(")");
            return description.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
