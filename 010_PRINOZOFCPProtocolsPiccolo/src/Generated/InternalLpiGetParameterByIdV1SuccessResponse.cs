/*
 * Represents the successful reply to the parameter-by-id read. A header byte holds an error flag
 * in bit 0 that must be clear, a Signed flag in bit 1 and a six-bit FloatConversion in bits 2 to
 * 7; a four-byte Value follows. The constructor parses through FromBytes, checks FloatConversion
 * against -32 to 31 and keeps the five consumed bytes for GetBytes and ToString. Any further bytes
 * go back to the caller. ToBytes packs the same fields into the five-byte form.
 */
using PRINOZO.Common.Extensions.System;
#pragma warning disable 1591
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using System;
    using System.Collections.Generic;
    using System.Text;

    // Response 		Respone length: 5 		
    internal class InternalLpiGetParameterByIdV1SuccessResponse : IInternalLpiGetParameterByIdV1SuccessResponse
    {
        public bool Signed { get; }

        public sbyte FloatConversion { get; }

        public uint Value { get; }

        public static bool Error { get; } = false;

        #region rawBytes
        private readonly ArraySegment<byte> _rawBytes;
        #endregion

        public InternalLpiGetParameterByIdV1SuccessResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            var (Signed, FloatConversion, Value) = FromBytes(rawBytes, out remainingBytes);

            {
                // When a remainder follows, only the five consumed bytes are kept, measured as the
                // distance between the two segment offsets. With no remainder the input is exactly
                // five bytes.
                _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;

            }

            this.Signed = Signed;
            this.FloatConversion = FloatConversion;
            this.Value = Value;

            {
                // These bounds are the range of a six-bit two's complement field, the width
                // FloatConversion occupies in the header byte.
                this.FloatConversion.ThrowIfOutOfBounds(nameof(this.FloatConversion), (sbyte)-32, (sbyte)31);

                this.Value.ThrowIfOutOfBounds(nameof(this.Value), uint.MinValue, uint.MaxValue);

            }

        }

        // packed byte bit
        public static IReadOnlyList<byte> ToBytes(
            bool signed,
            sbyte floatConversion,
            uint value)
        {
            var retVal = new List<byte>();
            byte cmdByte = default(byte);
            if (Error)
            {
                cmdByte |= 0b_0000_0001; //1
            }
            if (signed)
            {
                cmdByte |= 0b_0000_0010; //1
            }
            // Places the low six bits of floatConversion in bits 2 to 7, leaving the two flag bits
            // untouched. Example: -3 shifted left by 2 is -12, which as a byte is 0xF4, so bits 2
            // to 7 hold 111101, the six-bit form of -3. With signed also set, the header becomes
            // 0xF6.
            cmdByte |= (byte)((byte)(((sbyte)(floatConversion << 2) << 2)>> 2)); //1
            retVal.Add(cmdByte);
            retVal.AddRange(value.ToBigEndianBytes( 4));

            if (retVal.Count < 5)
            {
                retVal.AddRange(new byte[5 - retVal.Count]);
            }

            return retVal;
        }

        // packed byte bit
        public static (bool Signed, sbyte FloatConversion, uint Value) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for LpiGetParameterByIdV1");
            }

            // A set bit 0 marks an error reply, which has its own type, so it is rejected here.
            var errorVal = (bytes.Array[bytes.Offset] & 0b_0000_0001)!=0;
            if (errorVal != Error)
            {
                throw new PiccoloProtocolCommandException("Unexpected error value");
            }
            var signed = (bytes.Array[bytes.Offset] & 0b_0000_0010) != 0;
            // Casting to sbyte before the shift makes the shift arithmetic, so bit 7 is copied
            // downward and negative values come back. Example: header 0xF6 masks to 0xF4, which is
            // -12 as an sbyte, and shifts to -3.
            sbyte floatConversion = (sbyte)((sbyte)(bytes.Array[bytes.Offset] & 0b_1111_1100) >> 2);
            // The value occupies offsets 1 to 4, after the header byte.
            var value = bytes.GetUInt32( 1, true);

            remainingBytes = bytes.Count > 5 ? bytes.Skip( 5) : PiccoloProtocolExtensions.EmptyByteArray;

            return (signed, floatConversion, value);

        }

        public override string ToString()
        {
            var retVal = new StringBuilder("LpiGetParameterByIdV1SuccessResponse");

            retVal.Append("(");

            retVal.Append($"Error: {Error}");

            retVal.Append($", Signed: {this.Signed}");

            retVal.Append($", FloatConversion: {this.FloatConversion}");

            retVal.Append($", Value: {this.Value}");

            retVal.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            retVal.Append(")");
            return retVal.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
