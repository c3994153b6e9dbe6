/*
 * Parses and rebuilds the failure form of a SaveParameterArrayById reply, a fixed four-byte record
 * that carries no values. The first byte has bit 0 set for error and holds a six-bit error code in
 * bits 2 to 7. A 16-bit element count and a bit-width byte follow. The constructor parses the
 * input with FromBytes, keeps the four consumed bytes for GetBytes and ToString, and returns
 * anything after them to the caller.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

using System;
using System.Collections.Generic;
using System.Text;
using Common.Extensions.System;

internal class LpiSaveParameterArrayByIdV1ErrorResponse : ILpiSaveParameterArrayByIdV1ErrorResponse
{
    private readonly ArraySegment<byte> _rawBytes;
    public LpiSaveParameterArrayByIdV1ErrorResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        (LpiErrorCodes errorCode, ushort elementsRead, byte bitWidth) = FromBytes(rawBytes, out remainingBytes);
        _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        ErrorCode = errorCode;
        ElementsRead = elementsRead;
        BitWidth = bitWidth;
        ElementsRead.ThrowIfOutOfBounds(nameof(ElementsRead), 0, UInt16.MaxValue);
        BitWidth.ThrowIfOutOfBounds(nameof(BitWidth), 0, byte.MaxValue);
    }

    /// <summary>
    /// This value is static and always true. ToBytes therefore always sets bit 0, and FromBytes
    /// rejects any first byte whose bit 0 is clear.
    /// </summary>
    public static bool Error { get; } = true;
    public LpiErrorCodes ErrorCode { get; }
    public ushort ElementsRead { get; }
    public byte BitWidth { get; }

    public static IReadOnlyList<byte> ToBytes(LpiErrorCodes errorCode, ushort elementsRead, byte bitWidth)
    {
        var data = new List<byte>();
        byte flagsByte = 0;
        if (Error) flagsByte |= 0x01;
        // The code is shifted into bits 2 to 7, and only its low six bits survive the byte cast.
        // Example: code 3 gives 0x0C, which becomes 0x0D with the error bit.
        flagsByte |= (byte)((int)errorCode << 2);
        data.Add(flagsByte);
        data.AddRange(elementsRead.ToBigEndianBytes(2));
        data.AddRange(bitWidth.ToBigEndianBytes(1));
        if (data.Count < 4) data.AddRange(new byte[4 - data.Count]);
        return data;
    }
    public static (LpiErrorCodes errorCode, ushort elementsRead, byte bitWidth) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Count < 4) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for LpiSaveParameterArrayByIdV1");
        if (((bytes.Array[bytes.Offset] & 0x01) != 0) != Error) throw new PiccoloProtocolCommandException("Unexpected error value");
        // Masking with 0xfc drops bits 0 and 1, then the right shift by two recovers the code. For
        // a first byte of 0x0D the code is 3.
        var errorCode = (byte)(bytes.Array[bytes.Offset] & 0xfc) >> 2;
        ushort elementsRead = bytes.GetUInt16(1);
        var bitWidth = bytes.Array[bytes.Offset + 3];
        // The record is always four bytes long, so everything after them is the remainder.
        remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        return ((LpiErrorCodes)errorCode, elementsRead, bitWidth);
    }

    public override string ToString()
    {
        var text = new StringBuilder("LpiSaveParameterArrayByIdV1ErrorResponse(");
        text.Append($"Error: {Error}");
        text.Append($", ErrorCode: {ErrorCode}");
        text.Append($", ElementsRead: {ElementsRead}");
        text.Append($", BitWidth: {BitWidth}");
        text.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
        text.Append(')');
        return text.ToString();
    }

    public IReadOnlyList<byte> GetBytes() => _rawBytes;
}
