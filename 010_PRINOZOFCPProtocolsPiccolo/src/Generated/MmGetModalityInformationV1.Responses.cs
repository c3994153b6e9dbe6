/*
 * Decodes and encodes the reply to the modality-information request. The reply is a length byte,
 * then a byte whose low bits carry the sampling type, then fixed-point bytes holding the sampling
 * rate. The constructor calls FromBytes, which checks the declared length against the available
 * bytes and splits off trailing bytes. It then stores the values, keeps a segment covering only
 * this reply, and rejects a sampling rate outside 0 to 32767.5. ToBytes writes the same layout
 * with a declared length of 3.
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
    /// <para>Response to MmGetModalityInformation</para>
    /// </summary>
    internal  class MmGetModalityInformationV1Response : IMmGetModalityInformationV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public MmGetModalityInformationV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, samplingType, samplingRate) = FromBytes(rawBytes, out remainingBytes);

            // The kept segment ends where the remainder begins, which relies on the remainder
            // sharing rawBytes' array. With no remainder, the whole input segment is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            Length = length;
            SamplingType = samplingType;
            SamplingRate = samplingRate;

            // The rate must lie within the same 0 to 32767.5 range that the fixed-point
            // conversions in this file use.
            SamplingRate.ThrowIfOutOfBounds(nameof(SamplingRate), 0, 32767.5);
        }

        public byte Length { get; }
        public SamplingTypes SamplingType { get; }
        public double SamplingRate { get; }

        public static IReadOnlyList<byte> ToBytes(SamplingTypes samplingType, double samplingRate)
        {
            var bytes = new List<byte>();

            const byte length = 3;
            bytes.Add(length);
            // The sampling type is ORed into an otherwise zero byte, and FromBytes keeps only the
            // low two bits of that byte.
            byte field1 = 0;
            field1 |= (byte)samplingType;
            bytes.Add(field1);
            // This call uses the same range and arguments as GetDoubleFromFixedPointBytes in
            // FromBytes.
            bytes.AddRange(samplingRate.ToFixedPointBytes(0, 32767.5, false, 15, 1));

            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        public static (byte length, SamplingTypes samplingType, double samplingRate) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmGetModalityInformationV1");
            }

            var length = bytes.Array[bytes.Offset];
            // A declared length of 3 needs at least 4 bytes in the segment.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for MmGetModalityInformationV1");
            }

            // 0xFF >> 6 is 3, so only bits 0 and 1 become the sampling type. For a byte 0x06 the
            // type is 2.
            SamplingTypes samplingType = bytes.Count < 2 ? (SamplingTypes)0 : (SamplingTypes)(bytes.Array[bytes.Offset + 1] & (0xFF >> 6));
            // The rate is read starting at offset 2, and only when offsets 2 and 3 both exist;
            // otherwise it is 0.
            var samplingRate = bytes.Count < 4 ? (double)0 : PiccoloProtocolExtensions.GetDoubleFromFixedPointBytes(bytes, 2, 0, 32767.5, false, 15, 1);

            // Example: a 6-byte segment with length 3 gives 6 > 4, so its last two bytes become
            // the remainder.
            remainingBytes = bytes.Count > Math.Max(1, length + 1)
                ? bytes.Skip(Math.Max(1, length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, samplingType, samplingRate);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder(nameof(MmGetModalityInformationV1Response));
            stringBuilder.Append("(");
            stringBuilder.Append($"Length: {Length}");
            stringBuilder.Append($", SamplingType: {SamplingType}");
            stringBuilder.Append($", SamplingRate: {SamplingRate}");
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
