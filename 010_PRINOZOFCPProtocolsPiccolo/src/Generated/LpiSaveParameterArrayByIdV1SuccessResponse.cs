/*
 * Parses and rebuilds the success form of a SaveParameterArrayById reply. The first byte holds a
 * clear error bit 0, a signed flag in bit 1, and a six-bit signed float-conversion value in bits 2
 * to 7. A 16-bit element count, a bit-width byte and the packed values follow, with the values
 * sized as the count times the width, rounded up to whole bytes. The constructor parses the input
 * with FromBytes, requires the float conversion to lie between -32 and 31, keeps the consumed
 * slice for GetBytes and ToString, and returns any trailing bytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Extensions.System;
using static System.FormattableString;

internal class LpiSaveParameterArrayByIdV1SuccessResponse : ILpiSaveParameterArrayByIdV1SuccessResponse
{
    private readonly ArraySegment<byte> _rawBytes;
    public LpiSaveParameterArrayByIdV1SuccessResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        (bool signed, sbyte floatConversion, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> values) = FromBytes(rawBytes, out remainingBytes);
        _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        Signed = signed;
        FloatConversion = floatConversion;
        ElementsRead = elementsRead;
        BitWidth = bitWidth;
        Values = values;
        // The range -32 to 31 is exactly what a six-bit two's-complement field can hold.
        FloatConversion.ThrowIfOutOfBounds(nameof(FloatConversion), -32, 31);
        ElementsRead.ThrowIfOutOfBounds(nameof(ElementsRead), 0, UInt16.MaxValue);
        BitWidth.ThrowIfOutOfBounds(nameof(BitWidth), 0, byte.MaxValue);
    }

    /// <summary>
    /// This value is always false. FromBytes rejects any input with bit 0 set, and ToBytes never
    /// sets that bit.
    /// </summary>
    public static bool Error { get; } = false;
    public bool Signed { get; }
    public sbyte FloatConversion { get; }
    public ushort ElementsRead { get; }
    public byte BitWidth { get; }
    public IReadOnlyList<byte> Values { get; }

    public static IReadOnlyList<byte> ToBytes(bool signed, sbyte floatConversion, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> values)
    {
        var data = new List<byte>();
        byte flagsByte = 0;
        if (Error) flagsByte |= 0x01;
        if (signed) flagsByte |= 0x02;
        // The value is placed in bits 2 to 7 as two's complement. For -1: -1 << 2 is -4, the
        // six-bit shifts on an int leave -4 unchanged, and the byte cast keeps 0xFC.
        flagsByte |= (byte)((floatConversion << 2) << 6 >> 6);
        data.Add(flagsByte);
        data.AddRange(elementsRead.ToBigEndianBytes(2));
        data.AddRange(bitWidth.ToBigEndianBytes(1));
        data.AddRange(values);
        if (data.Count < 4) data.AddRange(new byte[4 - data.Count]);
        return data;
    }
    public static (bool signed, sbyte floatConversion, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> values) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Count < 4) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for LpiSaveParameterArrayByIdV1");
        if (((bytes.Array[bytes.Offset] & 0x01) != 0) != Error) throw new PiccoloProtocolCommandException("Unexpected error value");
        var signed = (bytes.Array[bytes.Offset] & 0x02) != 0;
        // Casting the masked byte to sbyte before the right shift makes the shift carry the sign.
        // Example: a first byte of 0xFE masks to 0xFC, which is -4 as an sbyte, and -4 >> 2 gives
        // -1; bit 1 of 0xFE also makes signed true.
        var floatConversion = (sbyte)((sbyte)(bytes.Array[bytes.Offset] & 0xfc) >> 2);
        ushort elementsRead = bytes.GetUInt16(1);
        var bitWidth = bytes.Array[bytes.Offset + 3];
        // The values take (elementsRead * bitWidth + 7) / 8 bytes; for example, 10 elements of 4
        // bits need 5 bytes. A shorter input makes the next line throw.
        var data = bytes.Count < 4 + ((elementsRead * bitWidth + 7) / 8) ? Array.Empty<byte>() : bytes.Skip(4).Take((elementsRead * bitWidth + 7) / 8).ToArray();
        if (data.Length < (elementsRead * bitWidth + 7) / 8) throw new ArgumentOutOfRangeException("values", Invariant($"Bytes count is less than expected array length ((elementsRead * bitWidth) + 7) / 8."));
        // Bytes after the header and the values are handed back as the remainder.
        remainingBytes = bytes.Count > 4 + data.Length ? bytes.Skip(4 + data.Length) : PiccoloProtocolExtensions.EmptyByteArray;
        return (signed, floatConversion, elementsRead, bitWidth, data);
    }

    public override string ToString()
    {
        var text = new StringBuilder("LpiSaveParameterArrayByIdV1SuccessResponse(");
        text.Append($"Error: {Error}");
        text.Append($", Signed: {Signed}");
        text.Append($", FloatConversion: {FloatConversion}");
        text.Append($", ElementsRead: {ElementsRead}");
        text.Append($", BitWidth: {BitWidth}");
        text.Append($", Values: [{Values.Count}] {Values.ToHexString(" ")}");
        text.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
        text.Append(')');
        return text.ToString();
    }

    public IReadOnlyList<byte> GetBytes() => _rawBytes;
}
