/*
 * Parses and builds the response that carries no fault log: a three-byte count followed by a
 * four-byte major version that must be zero. The constructor runs FromBytes to validate the input
 * and to find where this message ends, then keeps only that consumed slice as _rawBytes, which
 * GetBytes and ToString expose. ToBytes produces the matching seven bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;
// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBleFaultLogV1NoFaultLogResponse : IAfsReadBleFaultLogV1NoFaultLogResponse
    {
        public AfsReadBleFaultLogV1NoFaultLogResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            // remainingBytes begins where this message ends in the same array, so the offset
            // difference is the consumed length. With a ten-byte input at offset 0 and a count of
            // 4, the remainder starts at 7 and _rawBytes spans seven bytes. When nothing is left
            // over, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        }

        private readonly ArraySegment<byte> _rawBytes;

        public UInt32 LengthRead { get; }

        public static UInt32 VersionMajor { get; } = 0x0;

        public static IReadOnlyList<byte> ToBytes()
        {
            var values = new List<byte>();
            // The count is 4 because it covers the four version bytes appended next; the mask
            // keeps it within the three bytes written.
            var lengthRead = (4U & 0xFFFFFF).ToBigEndianBytes(3);
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)lengthRead);
            values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)0.ToBigEndianBytes(4));
            if (values.Count < 3)
            {
                values.AddRange((IEnumerable<byte>)(IReadOnlyList<byte>)new byte[3 - values.Count]);
            }
            return values;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)            
        {
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AfsReadBleFaultLogV1");
            }

            var count_of_bytes_remaining_for_this_message = PiccoloProtocolExtensions.GetUInt24((IReadOnlyList<byte>)bytes, 0, true);
            // The buffer must hold at least count + 1 bytes, so a count of 4 needs five or more
            // bytes here.
            if ((count_of_bytes_remaining_for_this_message < 0) || (bytes.Count < (Int64)(count_of_bytes_remaining_for_this_message + 1)))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsReadBleFaultLogV1");
            }

            var versionMajor = ((IReadOnlyList<byte>)bytes).GetUInt32(3, true);
            // Any major version other than 0 is rejected with a protocol exception rather than an
            // argument error.
            if (versionMajor != VersionMajor)
            {
                throw new PiccoloProtocolCommandException("Unexpected versionMajor value");
            }

            // The message spans the three count bytes plus count more, so a count of 4 consumes
            // seven bytes. Longer input yields the tail; otherwise the shared empty segment is
            // returned.
            remainingBytes = (bytes.Count > (Int32)Math.Max(3U, count_of_bytes_remaining_for_this_message + 3)) ? bytes.Skip((Int32)Math.Max(3U, count_of_bytes_remaining_for_this_message + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public override String ToString()
        {
            var stringBuilder = new StringBuilder("AfsReadBleFaultLogV1NoFaultLogResponse(");
            stringBuilder.Append($"LengthRead: {this.LengthRead}");
            stringBuilder.Append($", VersionMajor: {VersionMajor}");
            stringBuilder.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => this._rawBytes;
    }
}
