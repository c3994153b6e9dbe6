using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

/// <summary>
/// Decoded view of one equalizer treble state record, in the same layout as the middle response.
/// </summary>
internal class UiGetEqualizerTrebleControlStateV1Response : IUiGetEqualizerTrebleControlStateV1Response
{
    private readonly ArraySegment<byte> _rawBytes;

    public UiGetEqualizerTrebleControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        var (length, flags, level) = FromBytes(rawBytes, out remainingBytes);

        // Trims the raw bytes to this record when more data follows it.
        this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        this.Flags = flags;
        this.Level = level;

        PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Flags, nameof(this.Flags), 0, 255);
        PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Level, nameof(this.Level), 0, 255);
    }

    /// <summary>
    /// Length is never assigned and always reads 0.
    /// </summary>
    public byte Length { get; }
    public byte Flags { get; }
    public byte Level { get; }

    /// <summary>
    /// Provides a programming model view (as properties) consisting of the serialized data received without any propietary encoding for the UiGetEqualizerTrebleControlStateV1 response.
    /// </summary>
    /// <param name="flags">Information about treble command.
    /// Bit field that provides additional information about the treble response / command.
    /// bit3: DefinitionActive
    /// bit0-2: reserved.
    /// </param>
    /// <param name="level">Setting for treble.
    /// 3-digit, 7-segment Plus/Minus display comprising the equalizer treble setting.</param>
    /// <returns>An ordered list of bytes representing the data for UiGetEqualizerTrebleControlStateV1.</returns>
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
            throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for UiGetEqualizerTrebleControlStateV1");

        var length = bytes.Array[bytes.Offset];

        // The length byte counts the bytes after it, so length 2 needs at least 3 bytes.
        if (bytes.Count < length + 1)
            throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for UiGetEqualizerTrebleControlStateV1");

        // A missing field decodes as 0 instead of throwing.
        var flags = bytes.Count < 2 ? (byte)0 : bytes.Array[bytes.Offset + 1];
        var level = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];

        // Math.Max keeps at least the length byte consumed, so remaining always starts after the
        // record.
        remainingBytes = bytes.Count <= Math.Max(1, length + 1) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(Math.Max(1, length + 1));

        return (length, flags, level);
    }

    public override string ToString()
    {
        var sb = new StringBuilder($"UiGetEqualizerTrebleControlStateV1Response(");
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
