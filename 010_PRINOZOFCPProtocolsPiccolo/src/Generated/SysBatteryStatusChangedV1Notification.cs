/*
 * Parses and builds a system event that reports a voltage and a level. The constructor runs
 * FromBytes on the raw bytes, keeps only the bytes this event occupies for GetBytes, copies the
 * three fields and rejects a Level above 100. ToBytes writes the header 4, 4, a length byte of 3,
 * a two-byte voltage and a one-byte level. The two CanDeserialize overloads test a notification
 * object or raw bytes before parsing is attempted.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.FCP.Protocols.Piccolo;
  using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

  internal class SysBatteryStatusChangedV1Notification : ISysBatteryStatusChangedV1Notification
  {
    private readonly IReadOnlyList<byte> @_rawBytes;

    public SysBatteryStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        // When bytes follow this event, only the first remainingBytes.Offset bytes of rawBytes are
        // copied into a new array for GetBytes. Otherwise the list passed in is kept as is.
        var t = FromBytes(rawBytes, out remainingBytes);
        this._rawBytes = remainingBytes.Count > 0
                           ? (IReadOnlyList<byte>)new ArraySegment<byte>(
                               rawBytes.Take(remainingBytes.Offset).ToArray(),
                               0,
                               remainingBytes.Offset)
                           : rawBytes;
      Length=t.Length;
      Voltage=t.Voltage;
      Level=t.Level;
      // Level must lie between 0 and 100, while the Voltage bounds cover the whole ushort range.
      Voltage.ThrowIfOutOfBounds(nameof(Voltage), 0, 65535);
      Level.ThrowIfOutOfBounds(nameof(Level), 0, 100);
    }

    public byte Length { get; }

    public ushort Voltage { get; }

    public byte Level { get; }

    public IReadOnlyList<byte> GetBytes()
    {
      return this._rawBytes;
    }

    /// <summary>
    /// ToBytes(3700, 80) yields 4, 4, 3, 0x0E, 0x74, 0x50. These six bytes are the minimum the
    /// byte-based CanDeserialize accepts.
    /// </summary>
    public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level)
    {
      var data = new List<byte>();
      data.AddRange(4.ToBigEndianBytes(1));
      data.Add(4);
      data.Add(3); // Length
      data.AddRange(voltage.ToBigEndianBytes(2));
      data.AddRange(level.ToBigEndianBytes(1));
      return data;
    }

    /// <summary>
    /// The length byte at index 2 decides where the event ends, and bytes beyond the first length +
    /// 3 are returned as remainingBytes. Voltage and level fall back to 0 when the input is too
    /// short to hold them, so a five-byte input yields level 0.
    /// </summary>
    public static (byte Length, ushort Voltage, byte Level) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes[0] != 4)
      {
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      }

      if (bytes[1] != SubcmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      }

      var length = bytes[2];
      var voltage = bytes.Count < 5 ? (ushort)0 : bytes.GetUInt16(3, true);
      var level = bytes.Count < 6 ? (byte)0 : bytes[5];

      remainingBytes = bytes.Count > length + 3
                         ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                         : EmptyByteArray;
      return (length, voltage, level);
    }

    /// <summary>
    /// Matches on event group and event id rather than on the raw header bytes, and requires at
    /// least four argument bytes.
    /// </summary>
    public static bool CanDeserialize(IPiccoloEventNotification notification)
    {
      if (notification.GroupId != PiccoloEventGroupId.System)
      {
        return false;
      }

      if (notification.EventId != SubcmdId)
      {
        return false;
      }

      if (notification.ArgumentBytes.Count < 4)
      {
        return false;
      }
      return true;
    }

    public static bool CanDeserialize(IReadOnlyList<byte> bytes)
    {
      // Six bytes are required: two header bytes, the length byte, two voltage bytes and the level
      // byte.
      if (bytes.Count < 6)
      {
        return false;
      }

      if (bytes[0] != 4)
      {
        return false;
      }

      if (bytes[1] != SubcmdId)
      {
        return false;
      }

      return true;
    }

    public override string ToString()
    {
      var sb = new StringBuilder("SysBatteryStatusChangedV1Notification(");
      sb.Append($"{nameof(SubcmdId)}: {SubcmdId}");
      sb.Append($", {nameof(Length)}: {this.Length}");
      sb.Append($", {nameof(Voltage)}: {this.Voltage}");
      sb.Append($", {nameof(Level)}: {this.Level}");
      sb.Append(")");
      return sb.ToString();
    }

    public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.System;

    public static byte SubcmdId { get; } = 0x4;
  }
}
