using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

/// <summary>
/// Decoded view of one equalizer middle state record: a length byte followed by a flags byte and a
/// level byte.
/// </summary>
internal class UiGetEqualizerMiddleControlStateV1Response : IUiGetEqualizerMiddleControlStateV1Response
{
    private readonly ArraySegment<byte> _rawBytes;

    public UiGetEqualizerMiddleControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        var (length, flags, level) = FromBytes(rawBytes, out remainingBytes);

        // When more data follows, the raw bytes are trimmed to this record only, so GetBytes and
        // ToString cover just the bytes this response consumed.
        this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        this.Flags = flags;
        this.Level = level;

        // A byte always lies in 0 to 255, so these checks cannot fail for byte fields.
        PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Flags, nameof(this.Flags), 0, 255);
        PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Level, nameof(this.Level), 0, 255);
    }

    /// <summary>
    /// Length is never assigned in the constructor, so it always reads 0 even though FromBytes
    /// decodes it.
    /// </summary>
    public byte Length { get; }
    public byte Flags { get; }
    public byte Level { get; }

    /// <summary>
    /// Provides a programming model view (as properties) consisting of the serialized data received without any propietary encoding for the UiGetEqualizerMiddleControlStateV1 response.
    /// </summary>
    /// <param name="flags">Information about middle command.
    /// Bit field that provides additional information about the middle response / command.
    /// bit3: DefinitionActive
    /// bit0-2: reserved.
    /// </param>
    /// <param name="level">Setting for middle.
    /// 3-digit, 7-segment Plus/Minus display comprising the equalizer middle setting.</param>
    /// <returns>An ordered list of bytes representing the data for UiGetEqualizerMiddleControlStateV1.</returns>
    public static IReadOnlyList<byte> ToBytes(byte flags, byte level)
    {
        var bytes = new List<byte>();
        var length = (byte)2;
        bytes.Add(length);
        bytes.AddRange(flags.ToBigEndianBytes(1));
        bytes.AddRange(level.ToBigEndianBytes(1));

        // pad to minimum number of bytes
        if (bytes.Count < 1) bytes.AddRange(new byte[1 - bytes.Count]);

        return bytes;
    }

    public static (byte length, byte flags, byte level) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Count < 1)
            throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for UiGetEqualizerMiddleControlStateV1");

        var length = bytes.Array[bytes.Offset];

        // The first byte counts the bytes after it; with length 2 the segment must hold at least 3
        // bytes.
        if (bytes.Count < length + 1)
            throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for UiGetEqualizerMiddleControlStateV1");

        // Fields past the end of the segment decode as 0 rather than throwing, so a length byte of
        // 0 with a one-byte segment yields flags 0 and level 0.
        var flags = bytes.Count < 2 ? (byte)0 : bytes.Array[bytes.Offset + 1];
        var level = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];

        // The record spans length + 1 bytes; with length 2 and a 5-byte segment, the last 2 bytes
        // are handed back as remaining.
        remainingBytes = bytes.Count <= Math.Max(1, length + 1) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(Math.Max(1, length + 1));

        return (length, flags, level);
    }

    public override string ToString()
    {
        var sb = new StringBuilder($"UiGetEqualizerMiddleControlStateV1Response(");
        sb.Append($"Length: {this.Length}");
        sb.Append($", Flags: {this.Flags}");
        sb.Append($", Level: {this.Level}");
        sb.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");
        sb.Append(")");

        return sb.ToString();
    }

    /// <summary>
    /// Returns the serialized bytes that represent this Response as received from the Aid.
    /// </summary>
    public IReadOnlyList<byte> GetBytes()
    {
        return this._rawBytes;
    }
}
