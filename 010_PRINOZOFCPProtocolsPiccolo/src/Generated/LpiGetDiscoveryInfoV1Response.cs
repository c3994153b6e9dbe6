/*
 * Holds a discovery-info reply: a major and a minor version byte, followed by data running to the
 * end of the input. FromBytes splits the bytes into those parts. The constructor keeps the
 * consumed bytes and the parsed fields, and ToBytes writes the same layout back. ToString prints
 * the fields together with the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiGetDiscoveryInfoV1Response : ILpiGetDiscoveryInfoV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public LpiGetDiscoveryInfoV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (versionMajor, versionMinor, data) = FromBytes(rawBytes, out remainingBytes);
            // Keeps only the consumed bytes when a remainder exists; otherwise the whole input is
            // kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            Data = data;

            VersionMajor.ThrowIfOutOfBounds(nameof(VersionMajor), (byte) 0x00, (byte) 0xff);
            VersionMinor.ThrowIfOutOfBounds(nameof(VersionMinor), (byte) 0x00, (byte) 0xff);
        }

        public byte VersionMajor { get; }
        public byte VersionMinor { get; }
        public IReadOnlyList<byte> Data { get; }

        public static IReadOnlyList<byte> ToBytes(byte versionMajor, byte versionMinor, IReadOnlyList<byte> data)
        {
            var bytes = new List<byte>();
            bytes.AddRange(versionMajor.ToBigEndianBytes(1));
            bytes.AddRange(versionMinor.ToBigEndianBytes(1));
            bytes.AddRange(data);
            if (bytes.Count < 2)
                bytes.AddRange(new byte[2 - bytes.Count]);
            return bytes;
        }

        public static (byte versionMajor, byte versionMinor, IReadOnlyList<byte> data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Two bytes, the version pair, are the minimum; a shorter input raises
            // ArgumentOutOfRangeException.
            if (bytes.Count < 2)
                throw new ArgumentOutOfRangeException(paramName: nameof(bytes), message: "Data contains less than the minimum number of bytes for LpiGetDiscoveryInfoV1");

            var versionMajor = bytes.Array[bytes.Offset];
            var versionMinor = bytes.Array[bytes.Offset + 1];
            // Data takes every byte after the two version bytes; a 5-byte reply, for example,
            // gives versions from bytes 0 and 1 and 3 data bytes.
            var data = bytes
                .Skip(2)
                .ToArray();
            // Because data already took the rest of the input, nothing is left past it, and the
            // remainder is empty.
            remainingBytes = bytes.Count > (2 + data.Length) ?
                bytes.Skip(2 + data.Length) :
                PiccoloProtocolExtensions.EmptyByteArray;
        
            return (versionMajor, versionMinor, data);
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"LpiGetDiscoveryInfoV1Response(");
            sb.Append($"VersionMajor: {VersionMajor}");
            sb.Append($", VersionMinor: {VersionMinor}");
            sb.Append($", Data: [{Data.Count}] {Data.ToHexString(" ")}");
            // The raw bytes include the two version bytes, so their count is two more than the
            // data count.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the stored span itself, not a copy.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
