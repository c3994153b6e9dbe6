/*
 * Decodes and encodes the reply to the control-flags request: a length byte followed by an inhibit
 * byte and a force byte. The constructor runs FromBytes, which checks the declared length against
 * the available bytes and splits off any trailing bytes. It then keeps a segment covering only
 * this reply for GetBytes and ToString. ToBytes writes the layout that FromBytes reads.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// <para>Response to MmGetControlFlags</para>
    /// </summary>
    internal  class MmGetControlFlagsV1Response : IMmGetControlFlagsV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public MmGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, inhibit, force) = FromBytes(rawBytes, out remainingBytes);

            // The kept segment ends where the remainder begins, which relies on the remainder
            // sharing rawBytes' array. With no remainder, the whole input segment is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            Inhibit = inhibit;
            Force = force;

            Inhibit.ThrowIfOutOfBounds(nameof(Inhibit), 0, 0xFF);
            Force.ThrowIfOutOfBounds(nameof(Force), 0, 0xFF);
        }

        public byte Length { get; }
        public byte Inhibit { get; }
        public byte Force { get; }

        public static IReadOnlyList<byte> ToBytes(byte inhibit, byte force)
        {
            var bytes = new List<byte>();

            // The length byte is 2, matching the two value bytes that follow it.
            const byte length = 2;
            bytes.Add(length);
            bytes.AddRange(inhibit.ToBigEndianBytes(1));
            bytes.AddRange(force.ToBigEndianBytes(1));

            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        public static (byte length, byte inhibit, byte force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment has no length byte to read, so it is rejected before any indexing.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmGetControlFlagsV1");
            }

            var length = bytes.Array[bytes.Offset];
            // The declared length must fit in the segment: a length of 2 needs at least 3 bytes,
            // or the reply is reported as short.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for MmGetControlFlagsV1");
            }

            // Values missing from a short but length-consistent reply default to 0. For example, a
            // reply of the single byte 0 yields inhibit 0 and force 0.
            var inhibit = bytes.Count < 2 ? (byte)0 : bytes.Array[bytes.Offset + 1];
            var force = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];

            // Example: bytes 2, 5, 1, 9 give length 2, inhibit 5 and force 1, and since 4 > 3 the
            // remainder is the single byte 9.
            remainingBytes = bytes.Count > Math.Max(1, length + 1)
                ? bytes.Skip(Math.Max(1, length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, inhibit, force);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder(nameof(MmGetControlFlagsV1Response));
            stringBuilder.Append("(");
            stringBuilder.Append($"Length: {Length}");
            stringBuilder.Append($", Inhibit: {Inhibit}");
            stringBuilder.Append($", Force: {Force}");
            stringBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            stringBuilder.Append(")");

            return stringBuilder.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
