/*
 * Parses and rebuilds a SaveParameterArrayById reply whose error flag is an ordinary field rather
 * than a fixed value. The layout is a flags byte (bit 0 for error, bit 1 for signed), a 16-bit
 * element count, a bit-width byte, and then the packed values. The byte length of the values is
 * the element count times the bit width, rounded up to whole bytes. The constructor parses the
 * input with FromBytes, keeps the slice it consumed for GetBytes and ToString, and passes any
 * trailing bytes back to the caller.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Extensions.System;
using static System.FormattableString;

internal class LpiSaveParameterArrayByIdV1DefaultResponse : ILpiSaveParameterArrayByIdV1DefaultResponse
{
    private readonly ArraySegment<byte> _rawBytes;
    public LpiSaveParameterArrayByIdV1DefaultResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        (bool error, bool signed, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> values) = FromBytes(rawBytes, out remainingBytes);
        // When bytes follow this reply, the kept slice ends where the remainder begins, which the
        // offset difference gives. Otherwise the whole input is kept.
        _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        Error = error;
        Signed = signed;
        ElementsRead = elementsRead;
        BitWidth = bitWidth;
        Values = values;
        ElementsRead.ThrowIfOutOfBounds(nameof(ElementsRead), 0, UInt16.MaxValue);
        BitWidth.ThrowIfOutOfBounds(nameof(BitWidth), 0, byte.MaxValue);
    }

    public bool Error { get; }
    public bool Signed { get; }
    public ushort ElementsRead { get; }
    public byte BitWidth { get; }
    public IReadOnlyList<byte> Values { get; }

    public static IReadOnlyList<byte> ToBytes(bool error, bool signed, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> values)
    {
        var data = new List<byte>();
        byte flagsByte = 0;
        // Both flags share the first byte, so error and signed both set give 0x03.
        if (error) flagsByte |= 0x01;
        if (signed) flagsByte |= 0x02;
        data.Add(flagsByte);
        data.AddRange(elementsRead.ToBigEndianBytes(2));
        data.AddRange(bitWidth.ToBigEndianBytes(1));
        data.AddRange(values);
        if (data.Count < 4) data.AddRange(new byte[4 - data.Count]);
        return data;
    }
    public static (bool error, bool signed, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> values) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        // Four bytes is the fixed header. The values part may be empty when the count or the width
        // is zero.
        if (bytes.Count < 4) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for LpiSaveParameterArrayByIdV1");
        var error = (bytes.Array[bytes.Offset] & 0x01) != 0;
        var signed = (bytes.Array[bytes.Offset] & 0x02) != 0;
        ushort elementsRead = bytes.GetUInt16(1);
        var bitWidth = bytes.Array[bytes.Offset + 3];
        // The values take (elementsRead * bitWidth + 7) / 8 bytes. Example: 3 elements of 12 bits
        // make 36 bits, and (36 + 7) / 8 = 5 bytes. A shorter input yields an empty array, which
        // the next line turns into an exception unless the expected length is zero.
        var data = bytes.Count < 4 + ((elementsRead * bitWidth + 7) / 8) ? Array.Empty<byte>() : bytes.Skip(4).Take((elementsRead * bitWidth + 7) / 8).ToArray();
        if (data.Length < (elementsRead * bitWidth + 7) / 8) throw new ArgumentOutOfRangeException("values", Invariant($"Bytes count is less than expected array length ((elementsRead * bitWidth) + 7) / 8."));
        // Bytes after the header and the values are returned as the remainder.
        remainingBytes = bytes.Count > 4 + data.Length ? bytes.Skip(4 + data.Length) : PiccoloProtocolExtensions.EmptyByteArray;
        return (error, signed, elementsRead, bitWidth, data);
    }

    public override string ToString()
    {
        var text = new StringBuilder("LpiSaveParameterArrayByIdV1DefaultResponse(");
        text.Append($"Error: {Error}");
        text.Append($", Signed: {Signed}");
        text.Append($", ElementsRead: {ElementsRead}");
        text.Append($", BitWidth: {BitWidth}");
        text.Append($", Values: [{Values.Count}] {Values.ToHexString(" ")}");
        text.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
        text.Append(')');
        return text.ToString();
    }

    public IReadOnlyList<byte> GetBytes() => _rawBytes;
}
