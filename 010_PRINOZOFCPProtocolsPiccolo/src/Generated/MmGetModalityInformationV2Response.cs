/*
 * Decodes and encodes the reply to the modality-information request. The reply holds a length byte
 * of at least 4, a return code, a sampling type in the low two bits of the next byte, and a
 * fixed-point sampling rate. The constructor parses with FromBytes, keeps only this reply's bytes
 * for GetBytes and ToString, and rejects a rate outside 0 to 32767.5. ToBytes writes the same
 * layout, padded to the 5-byte minimum that FromBytes requires.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmGetModalityInformationV2Response : IMmGetModalityInformationV2Response
    {
        /// <summary>
        /// Holds just this reply's bytes; any trailing data goes to the caller through
        /// remainingBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public MmGetModalityInformationV2Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var collectBytes = FromBytes(rawBytes, out remainingBytes);
            // When a remainder exists, the stored segment ends where the remainder starts;
            // otherwise the whole input is kept. Example: seven bytes with length 4 store the
            // first 5 and return the last 2.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;
            (
                Length,
                ReturnCode,
                SamplingType,
                SamplingRate
            ) = collectBytes;

            // Throws when the decoded rate lies outside 0 to 32767.5, the same bounds passed to
            // the fixed-point conversion.
            SamplingRate.ThrowIfOutOfBounds(nameof(SamplingRate), 0, 32767.5d);
        }

        public byte Length { get; }
        public MmErrorCodes ReturnCode { get; }
        public SamplingTypes SamplingType { get; }
        public double SamplingRate { get; }

        public static IReadOnlyList<byte> ToBytes(MmErrorCodes returnCode, SamplingTypes samplingType, double samplingRate)
        {
            var bytes = new List<byte>();
            // A declared length of 4 is the smallest that FromBytes accepts. It covers the return
            // code, the sampling type byte and the rate bytes up to the 5-byte minimum.
            const byte Length = 4;
            bytes.Add(Length);

            bytes.AddRange(((int)returnCode).ToBigEndianBytes(1));
            var trimFlags0 = new byte();
            // The sampling type fills the whole byte here, while FromBytes keeps only its low two
            // bits.
            trimFlags0 |= (byte)((int)samplingType);
            bytes.Add(trimFlags0);

            // The rate's range and conversion parameters must match those passed to
            // GetDoubleFromFixedPointBytes in FromBytes, or a round trip changes the value.
            bytes.AddRange(samplingRate.ToFixedPointBytes(0, 32767.5, false, 15, 1));
            // Zero padding guarantees the 5 bytes FromBytes demands, whatever the rate conversion
            // returned.
            if (bytes.Count < 5)
            {
                bytes.AddRange(new byte[5 - bytes.Count]);
            }
            return bytes;
        }

        public static (byte Length, MmErrorCodes ReturnCode, SamplingTypes SamplingType, double SamplingRate) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Unlike the record-count reply, this one rejects anything below 5 bytes outright.
            if (bytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmGetModalityInformationV2");
            }
            var index0 = bytes.Array[bytes.Offset];
            // A declared length under 4 is refused even if enough bytes are present, and so is a
            // length that runs past the data.
            if (index0 < 4 || bytes.Count < index0 + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for MmGetModalityInformationV2");
            }
            var index1 = bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] : (byte)0;
            var returnCode = (MmErrorCodes)index1;
            // Only the low two bits select the sampling type, so a byte of 0x06 decodes as 2.
            var index2 = bytes.Count >= 3 ? (byte)(bytes.Array[bytes.Offset + 2] & 0x3) : (byte)0;
            var samplingType = (SamplingTypes)index2;

            // Reads the rate from position 3 with the same fixed-point parameters that ToBytes
            // uses.
            var samplingRate = bytes.Count < 5 ? default : bytes.GetDoubleFromFixedPointBytes(3, 0, 32767.5, false, 15, 1);

            // At least 5 bytes are consumed even if the declared length is smaller. With length 6
            // and 8 bytes of input, 7 are consumed and 1 is returned.
            remainingBytes = bytes.Count > Math.Max(5, index0 + 1) ? bytes.Skip(Math.Max(5, index0 + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return
            (
                index0,
                returnCode,
                samplingType,
                samplingRate
            );
        }

        public override string ToString()
        {
            var sb = new StringBuilder("MmGetModalityInformationV2Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", ReturnCode: {ReturnCode}");
            sb.Append($", SamplingType: {SamplingType}");
            sb.Append($", SamplingRate: {SamplingRate}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
