using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <remarks>
    /// Command Symbol: PCLO_LPI_DEBUG_GET_PARAMETER_INFO_V1_RESPONSE
    /// </remarks>
    internal class DebugGetParameterInfoV1Response : IDebugGetParameterInfoV1Response
    {
        /// <summary>
        /// Holds only the bytes consumed for this message, for GetBytes and ToString.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Constructor for <see cref="IDebugGetParameterInfoV1Response"/>
        /// </summary>
        /// <param name="rawBytes">The response from a query</param>
        /// <param name="remainingBytes">The remaining bytes after decoding</param>
        public DebugGetParameterInfoV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Decoding runs before any property is assigned, so an error reply or a short buffer
            // throws before the object is populated.
            var decodedRawBytes = FromBytes(rawBytes, out remainingBytes);
            // For example, with a length byte of 20 and 30 input bytes, _rawBytes covers 21 bytes
            // and remainingBytes covers 9.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;

            Error = decodedRawBytes.error;
            ErrorCode = decodedRawBytes.errorCode;
            ContextIndex = decodedRawBytes.contextIndex;
            GroupIndex = decodedRawBytes.groupIndex;
            ParameterIndex = decodedRawBytes.parameterIndex;
            IntegerBitCount = decodedRawBytes.integerBitCount;
            SignBitCount = decodedRawBytes.signBitCount;
            FractionalBitCount = decodedRawBytes.fractionalBitCount;
            ElementCount = decodedRawBytes.elementCount;
            Minimum = decodedRawBytes.minimum;
            Maximum = decodedRawBytes.maximum;
            Input = decodedRawBytes.input;
            Output = decodedRawBytes.output;
            Cacheable = decodedRawBytes.cacheable;

            // Verify values with their limits
            ContextIndex.ThrowIfOutOfBounds(nameof(ContextIndex), (ushort)0, (ushort)65535);
            GroupIndex.ThrowIfOutOfBounds(nameof(GroupIndex), (ushort)0, (ushort)65535);
            ParameterIndex.ThrowIfOutOfBounds(nameof(ParameterIndex), (ushort)0, (ushort)65535);
            // Unlike the full-range checks, these three can actually reject decoded data.
            // IntegerBitCount comes from 7 bits (0 to 127) but is allowed only 0 to 32.
            IntegerBitCount.ThrowIfOutOfBounds(nameof(IntegerBitCount), (byte)0, (byte)32);
            // SignBitCount is a single bit, so 0 or 1 always passes.
            SignBitCount.ThrowIfOutOfBounds(nameof(SignBitCount), (byte)0, (byte)1);
            // FractionalBitCount is a signed byte (-128 to 127) limited to -32 to 32. For example,
            // a raw byte of 0xDF decodes to -33 and throws.
            FractionalBitCount.ThrowIfOutOfBounds(nameof(FractionalBitCount), (sbyte)-32, (sbyte)32);
            ElementCount.ThrowIfOutOfBounds(nameof(ElementCount), (ushort)0, (ushort)65535);
            Minimum.ThrowIfOutOfBounds(nameof(Minimum), (uint)0, (uint)4294967295);
            Maximum.ThrowIfOutOfBounds(nameof(Maximum), (uint)0, (uint)4294967295);
        }

        /// <summary>
        /// Declaration: byte<br />
        /// Size: 1 byte
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Declaration: bool error<br />
        /// Size: 1/8 byte
        /// </summary>
        public bool Error { get; }

        /// <summary>
        /// Declaration: <see cref="LpiErrorCodes"/> errorCode<br />
        /// Size: 6/8 byte
        /// </summary>
        public LpiErrorCodes ErrorCode { get; }

        /// <summary>
        /// Declaration: ushort contextIndex<br />
        /// Size: 2 bytes
        /// </summary>
        public ushort ContextIndex { get; }

        /// <summary>
        /// Declaration: ushort groupIndex<br />
        /// Size: 2 bytes
        /// </summary>
        public ushort GroupIndex { get; }

        /// <summary>
        /// Declaration: ushort parameterIndex<br />
        /// Size: 2 bytes
        /// </summary>
        public ushort ParameterIndex { get; }

        /// <summary>
        /// Declaration: byte integerBitCount<br />
        /// Size: 7/8 byte
        /// </summary>
        public byte IntegerBitCount { get; }

        /// <summary>
        /// Declaration: byte signBitCount<br />
        /// Size: 1/8 byte
        /// </summary>
        public byte SignBitCount { get; }

        /// <summary>
        /// Declaration: sbyte fractionalBitCount<br />
        /// Size: 1 byte
        /// </summary>
        /// <remarks>
        /// Encodings: 2's complement
        /// </remarks>
        public sbyte FractionalBitCount { get; }

        /// <summary>
        /// Declaration: ushort elementCount<br />
        /// Size: 2 bytes
        /// </summary>
        public ushort ElementCount { get; }

        /// <summary>
        /// Declaration: uint minimum<br />
        /// Size: 4 bytes
        /// </summary>
        public uint Minimum { get; }

        /// <summary>
        /// Declaration: uint maximum<br />
        /// Size: 4 bytes
        /// </summary>
        public uint Maximum { get; }

        /// <summary>
        /// Declaration: bool input<br />
        /// Size: 1/8 byte
        /// </summary>
        public bool Input { get; }

        /// <summary>
        /// Declaration: bool output<br />
        /// Size: 1/8 byte
        /// </summary>
        public bool Output { get; }

        /// <summary>
        /// Declaration: bool cacheable<br />
        /// Size: 1/8 byte
        /// </summary>
        public bool Cacheable { get; }

        /// <summary>
        /// Converts the POCO to a byte array suitable for passing to a wrapper interface
        /// </summary>
        /// <param name="error">Whether the AID ran into an error executing the command</param>
        /// <param name="errorCode">The reason the AID ran into an error executing the command</param>
        /// <param name="contextIndex">The ContextIndex of the parameter</param>
        /// <param name="groupIndex">The GroupIndex of the group</param>
        /// <param name="parameterIndex">The ParameterIndex of the parameter</param>
        /// <param name="integerBitCount">The integerBitCount of the parameter</param>
        /// <param name="signBitCount">The signBitCount of the parameter</param>
        /// <param name="fractionalBitCount">The fractionalBitCount of the parameter</param>
        /// <param name="elementCount">The elementCount of the parameter</param>
        /// <param name="minimum">The minimum value of the parameter value</param>
        /// <param name="maximum">The maximum value of the parameter value</param>
        /// <param name="input">Whether the parameter can be controlled by the host</param>
        /// <param name="output">Whether the parameter value can be queried by the host</param>
        /// <param name="cacheable">Deprecated, use OUTPUT, PARAM_FLAG_OUTPUT</param>
        public static IReadOnlyList<byte> ToBytes(bool error, LpiErrorCodes errorCode, ushort contextIndex, ushort groupIndex, ushort parameterIndex, byte integerBitCount, byte signBitCount, sbyte fractionalBitCount, ushort elementCount, uint minimum, uint maximum, bool input, bool output, bool cacheable)
        {
            var bytes = new List<byte>();
            // Payload after the length byte: 1 error byte + 6 index bytes + 2 bit-count bytes + 2
            // element-count bytes + 4 + 4 limit bytes + 1 flags byte = 20.
            byte length = /* PayloadLength */ 20;
            bytes.Add(length);

            var byte0 = (byte)0;
            if (error)
            {
                byte0 |= /* ErrorMask */ 0x01;
            }
            byte0 |= (byte)((byte)errorCode << /* ErrorCodeShiftLeft */ 2);
            bytes.Add(byte0);
            bytes.AddRange(contextIndex.ToBigEndianBytes(2));
            bytes.AddRange(groupIndex.ToBigEndianBytes(2));
            bytes.AddRange(parameterIndex.ToBigEndianBytes(2));
            var byteInteger0 = (uint)0;

            // The 16-bit word holds integerBitCount in bits 8 to 14 and the sign bit in bit 15.
            // Its high byte becomes wire byte 8, which FromBytes splits with 0x7F and 0x80.
            byteInteger0 |= (uint)integerBitCount << /* IntegerBitCountDefinitionShiftLeft */ 8;
            // An integerBitCount above 127 would overflow into the sign bit at bit 15, and
            // signBitCount values above 1 spill past bit 15 and are dropped.
            byteInteger0 |= (uint)signBitCount << /* SignBitCountDefinitionShiftLeft */ 15;
            
            // The cast to byte keeps the two's complement low byte in bits 0 to 7, so it cannot
            // sign-extend into the bit-count byte. For example, -2 becomes 0xFE.
            byteInteger0 |= (byte)(fractionalBitCount << 8 >> 8);
            bytes.AddRange(byteInteger0.ToBigEndianBytes(2));
            bytes.AddRange(elementCount.ToBigEndianBytes(2));
            bytes.AddRange(minimum.ToBigEndianBytes(4));
            bytes.AddRange(maximum.ToBigEndianBytes(4));
            // The same byte0 variable is reused for the trailing flags byte. It is reset here so
            // that error bits are not carried into it.
            byte0 = 0;
            if (input)
            {
                byte0 |= /* InputMask */ 0x01;
            }
            if (output)
            {
                byte0 |= /* OutputMask */ 0x02;
            }
            if (cacheable)
            {
                // Bit 6 holds cacheable. Bits 2 to 5 and bit 7 stay clear.
                byte0 |= /* CacheableMask */ 0x40;
            }
            bytes.Add(byte0);
            if (bytes.Count < 1) bytes.AddRange(new byte[1 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Converts a byte array to a POCO
        /// </summary>
        /// <param name="bytes">The raw bytes from a stream of data</param>
        /// <param name="remainingBytes">The remaining bytes after decoding</param>
        public static (byte length, bool error, LpiErrorCodes errorCode, ushort contextIndex, ushort groupIndex, ushort parameterIndex, byte integerBitCount, byte signBitCount, sbyte fractionalBitCount, ushort elementCount, uint minimum, uint maximum, bool input, bool output, bool cacheable) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            /* PayloadLength */
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DebugGetParameterInfoV1");
            var length = bytes.Array[bytes.Offset];
            // A length byte of 20 needs 21 bytes or more. The per-field Count checks below then
            // only matter when the length byte is smaller.
            if (bytes.Count < length + 1) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DebugGetParameterInfoV1");

            // An error reply throws here, before any field is decoded.
            var error = bytes.Count >= 2 && ((bytes.Array[bytes.Offset + 1] & 0x01) != 0);
            if (error) throw new ArgumentOutOfRangeException(nameof(error), $"Unexpected value {error}");

            var errorCode = (LpiErrorCodes)(bytes.Count < 2 ? 0 : ((byte)(bytes.Array[bytes.Offset + 1] & 252) >> 2));
            if ((int)errorCode != 0) throw new ArgumentOutOfRangeException(nameof(errorCode), $"Unexpected enum value {errorCode}");

            var contextIndex = (ushort)(bytes.Count < 4 ? 0 : bytes.GetUInt16(2, true));
            var groupIndex = (ushort)(bytes.Count < 6 ? 0 : bytes.GetUInt16(4, true));
            var parameterIndex = (ushort)(bytes.Count < 8 ? 0 : bytes.GetUInt16(6, true));

            // IntegerBitCount
            var integerBitCount = (byte)(bytes.Count < 9 ? 0 : bytes.Array[bytes.Offset + 8] & 0x7F);

            // SignBitCount
            var signBitCount = (byte)(bytes.Count < 9 ? 0 : (byte)(bytes.Array[bytes.Offset + 8] & 0x80) >> 7);

            // FractionalBitCount
            var fractionalBitCount = bytes.Count < 10 ? (sbyte)0 : unchecked((sbyte)bytes.Array[bytes.Offset + 9]);

            var elementCount = (ushort)(bytes.Count < 12 ? 0 : bytes.GetUInt16(10, true));
            var minimum = (uint)(bytes.Count < 16 ? 0 : bytes.GetUInt32(12, true));
            // Minimum and maximum are read as unsigned 32-bit big-endian values. Their full-range
            // bounds checks cannot fail.
            var maximum = (uint)(bytes.Count < 20 ? 0 : bytes.GetUInt32(16, true));
            var input = bytes.Count >= 21 && ((bytes.Array[bytes.Offset + 20] & 0x01) != 0);
            var output = bytes.Count >= 21 && ((bytes.Array[bytes.Offset + 20] & 0x02) != 0);
            var cacheable = bytes.Count >= 21 && ((bytes.Array[bytes.Offset + 20] & 0x40) != 0);
            // Consumption follows the length byte, not the fields read, so a longer payload is
            // skipped as a whole.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            /* PayloadLength */

            return (length, error, errorCode, contextIndex, groupIndex, parameterIndex, integerBitCount, signBitCount, fractionalBitCount, elementCount, minimum, maximum, input, output, cacheable);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var builder = new StringBuilder(nameof(DebugGetParameterInfoV1Response));
            builder.Append("(");
            builder.Append($"Length: {Length}");
            builder.Append($", Error: {Error}");
            builder.Append($", ErrorCode: {ErrorCode}");
            builder.Append($", ContextIndex: {ContextIndex}");
            builder.Append($", GroupIndex: {GroupIndex}");
            builder.Append($", ParameterIndex: {ParameterIndex}");
            builder.Append($", IntegerBitCount: {IntegerBitCount}");
            builder.Append($", SignBitCount: {SignBitCount}");
            builder.Append($", FractionalBitCount: {FractionalBitCount}");
            builder.Append($", ElementCount: {ElementCount}");
            builder.Append($", Minimum: {Minimum}");
            builder.Append($", Maximum: {Maximum}");
            builder.Append($", Input: {Input}");
            builder.Append($", Output: {Output}");
            builder.Append($", Cacheable: {Cacheable}");
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
