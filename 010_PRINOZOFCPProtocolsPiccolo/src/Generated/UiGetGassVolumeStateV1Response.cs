using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

/// <summary>
/// Decoded gass volume record: a length byte, a bit field whose bit 0 is mute, then the index,
/// level and default value bytes.
/// </summary>
internal class UiGetGassVolumeStateV1Response : IUiGetGassVolumeStateV1Response
{
    private readonly ArraySegment<byte> _rawBytes;

    /// <summary>
    /// Initializes a new instance of the <see cref="UiGetGassVolumeStateV1Response"/> class.
    /// </summary>
    /// <param name="rawBytes">The raw bytes</param>
    /// <param name="remainingBytes">The remaining bytes</param>
    public UiGetGassVolumeStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        var (length, muted, index, level, defaultValue) = FromBytes(rawBytes, out remainingBytes);

        // Limits the raw bytes to this record when more data follows, so GetBytes returns only
        // this record.
        this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        // Length is never assigned and always reads 0, even though FromBytes decodes it.
        this.Muted = muted;
        this.Index = index;
        this.Level = level;
        this.DefaultValue = defaultValue;

        // A byte is always within 0 to 255, so these checks never throw.
        PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Index, nameof(this.Index), 0, 255);
        PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Level, nameof(this.Level), 0, 255);
        PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.DefaultValue, nameof(this.DefaultValue), 0, 255);
    }

    public byte Length { get; }
    public bool Muted { get; }
    public byte Index { get; }
    public byte Level { get; }
    public byte DefaultValue { get; }

    /// <summary>
    /// Provides a programming model view (as properties) consisting of the serialized data received without any propietary encoding for the UiGetGassVolumeStateV1 response.
    /// </summary>
    /// <param name="muted">
    /// Bit field providing additional information.
    /// bit 0: 1 = muted, 0 = not muted, bit 1...7 = reserved
    /// </param>
    /// <param name="index">
    /// Values determined by the enumeration defined in TEnumerationDefinition for the enumeration returned by TCmd_2_9_UiGetEnumerationItem with Param1 = QE_GassVolumeIndex (0x0A00). Represents the current GASS index as shown on the display.
    /// Like Level this is an index into the gain list as defined in TEnumerationDefinition for QE_GassVolumeGain (0x0C00). However, whereas the Level index is referring to gain attributed to the GASS channels, this index is referring to the logarithmic gain applied to the output signal in a receiving device. This value can be queried through Param1 = QE_GassVolumeLogarithmicGain (0x0A01) of the command TCmd_2_9_UiGetEnumerationItem and translated into a decimal number through the QE_EnumerationData of the querried enumeration ID.
    /// This value is effective only if the UiSetGassVolumeControlStateV1.Muted bit is not set.
    /// Min: 0, Max: 120
    /// </param>
    /// <param name="level">
    /// Values determined by the enumeration defined in TEnumerationDefinition for the enumeration returned by TCmd_2_9_UiGetEnumerationItem with Param1 = QE_GassVolumeLevel (0x0A11). Represents the GASS gain attributed to the different channels of the GASS. It is directy proportional to the leftmost two figures of the source remote GASS display.
    /// UiSetGassVolume is setting one GASS channel.
    /// This value can be queried through Param1 = QE_GassVolumeGain (0x0C00) of the command TCmd_2_9_UiGetEnumerationItem and translated into a decimal number through the QE_EnumerationData of the querried enumeration ID.
    /// </param>
    /// <param name="defaultValue">
    /// Provides the default AVRC value of the GASS volume.
    /// Values determined by the enumeration defined in TEnumerationDefinition for the enumeration returned by TCmd_2_9_UiGetEnumerationItem with Param1 = QE_GassVolumeDefault (0x0A10). Represents the index of QE_GassVolumeGain defining the default value of the GASS. This value matches the value of TCmd_0_41_UiGetVolumeDefaultValue.
    /// QE_GassVolumeLevel is directly connected to the AVRC value defining the volume, TGcp_0_13_PublishVolumeUpdate.
    /// - Volume set to 0 = -∞ (-60), because of a translation of this value into a GASS value with maximum attenuation resulting in -∞ (-60),
    /// - Volume set to 113 = 0, because of a translation of this value into a GASS value with zero attenuation,
    /// - Volume set to 120 = +35.
    /// New volumes are therefore to be set by QE_GassVolumeLevel instead of using the volume value of AVRC.
    /// </param>
    /// <returns>An ordered list of bytes representing the data for UiGetGassVolumeStateV1.</returns>
    public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
    {
        var bytes = new List<byte>();
        var length = (byte)4;
        bytes.Add(length);
        var byte2 = (byte)0;
        // Only bit 0 carries mute; bits 1 to 7 are written as 0.
        if (muted) byte2 |= 1; // bitfield
        bytes.Add(byte2);
        bytes.AddRange(index.ToBigEndianBytes(1));
        bytes.AddRange(level.ToBigEndianBytes(1));
        bytes.AddRange(defaultValue.ToBigEndianBytes(1));

        // pad to minimum number of bytes
        if (bytes.Count < 1) bytes.AddRange(new byte[1 - bytes.Count]);

        return bytes;
    }

    /// <summary>
    /// Extracts a single <see cref="UiGetGassVolumeStateV1Response"/> from the beginning of the data in <paramref name="bytes"/>.
    /// If additional data is available it will be returned in <paramref name="remainingBytes"/>.
    /// </summary>
    /// <param name="bytes">Data received from the aid.</param>
    /// <param name="remainingBytes">Any data that was provided in bytes that is not processed and should be offered up for additional processing.</param>
    /// <returns>
    /// A tuple (length, muted, index, level, defaultValue) containing the relevant properties of the <see cref="UiGetGassVolumeStateV1Response"/> class.
    /// </returns>
    public static (byte length, bool muted, byte index, byte level, byte defaultValue) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Count < 1)
            throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for UiGetGassVolumeStateV1");

        var length = bytes.Array[bytes.Offset];

        // The length byte counts the bytes after it; length 4 needs at least 5 bytes in the
        // segment.
        if (bytes.Count < length + 1)
            throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for UiGetGassVolumeStateV1");

        // Only bit 0 is read, so a byte of 0x03 decodes as muted and the reserved bits are
        // ignored.
        var muted = bytes.Count < 2 ? false : (bytes.Array[bytes.Offset + 1] & 1) != 0;
        // Fields the segment does not reach decode as 0 instead of throwing; with length 1 and two
        // bytes, index, level and default value all become 0.
        var index = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
        var level = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
        var defaultValue = bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4];

        // The record spans length + 1 bytes; with length 4 and 7 bytes, the last 2 bytes are
        // returned as remaining.
        remainingBytes = bytes.Count <= Math.Max(1, length + 1) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(Math.Max(1, length + 1));

        return (length, muted, index, level, defaultValue);
    }

    /// <summary>
    /// Provides a string representation of the <see cref="UiGetGassVolumeStateV1Response"/> object consisting of the properties parsed for this command.
    /// </summary>
    /// <returns>String representation.</returns>
    public override string ToString()
    {
        var sb = new StringBuilder($"UiGetGassVolumeStateV1Response(");
        sb.Append($"Length: {this.Length}");
        sb.Append($", Muted: {this.Muted}");
        sb.Append($", Index: {this.Index}");
        sb.Append($", Level: {this.Level}");
        sb.Append($", DefaultValue: {this.DefaultValue}");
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
