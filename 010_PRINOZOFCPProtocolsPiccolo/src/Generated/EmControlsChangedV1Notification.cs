namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.FCP.Protocols.Piccolo;

  internal class EmControlsChangedV1Notification : IEmControlsChangedV1Notification
  {
    private readonly IReadOnlyList<byte> _rawBytes;

    /// <summary>
    /// EmControlsChangedV1Notification
    /// </summary>
    public EmControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
      var results = FromBytes(rawBytes, out remainingBytes);

      // The remainder's Offset serves as this frame's byte count, so only the leading bytes are
      // copied. With no remainder, the input list is stored unchanged.
      this._rawBytes = remainingBytes.Count > 0
        ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), offset: 0, count: remainingBytes.Offset)
        : rawBytes;

      this.Inhibit = results.inhibit;

      this.Force = results.force;

      PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Inhibit, nameof(this.Inhibit), (byte)Byte.MinValue, (byte)Byte.MaxValue);

      PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Force, nameof(this.Force), (byte)Byte.MinValue, (byte)Byte.MaxValue);
    }

    public byte Length { get; }

    public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.EmergencyManagement;

    public static byte SubcmdId { get; } = 2;

    public byte Inhibit { get; }

    public byte Force { get; }

    /// <summary>
    /// GetBytes
    /// </summary>
    public IReadOnlyList<byte> GetBytes()
    {
      return this._rawBytes;
    }

    public static IReadOnlyList<byte> ToBytes(byte inhibit, byte force)
    {
      var result = new List<byte>();
      result.AddRange(((int)EnsEventGroupIds.EmergencyManagement).ToBigEndianBytes(1));
      result.Add(2);

      // Length
      byte length = 2;
      // Length 2 counts the two one-byte fields after it, giving a five-byte frame.
      result.Add(length);

      // Inhibit
      result.AddRange(inhibit.ToBigEndianBytes(size: 1));

      // Force
      result.AddRange(force.ToBigEndianBytes(size: 1));

      return result;
    }

    public static (byte length, byte inhibit, byte force) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes[0] != (byte)EnsEventGroupIds.EmergencyManagement)
      {
        throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
      }

      if (bytes[1] != SubcmdId)
      {
        throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
      }

      byte length = bytes[2];

      // A field lying past the end of the input decodes as 0 instead of throwing. For example, a
      // four-byte input yields its inhibit byte and force 0.
      byte inhibit = bytes.Count < (3 + 1) ? (byte)0 : bytes[3];

      byte force = bytes.Count < (4 + 1) ? (byte)0 : bytes[4];

      // The frame spans 3 plus the length byte. With length 2 and an 8-byte input, the three bytes
      // from offset 5 onward are returned as the remainder.
      remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

      return (length, inhibit, force);
    }

    public static bool CanDeserialize(IPiccoloEventNotification notification)
    {
      if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement)
      {
        return false;
      }

      if (notification.EventId != EmControlsChangedV1Notification.SubcmdId)
      {
        return false;
      }

      // Three argument bytes are required, one more than the two field bytes.
      if (notification.ArgumentBytes.Count < 3)
      {
        return false;
      }

      return true;
    }

    public static bool CanDeserialize(IReadOnlyList<byte> bytes)
    {
      // Five bytes covers the header and both fields, so a buffer accepted here never reaches the
      // zero defaults in FromBytes.
      if (bytes.Count < 5)
      {
        return false;
      }

      if (bytes[0] != (byte)EnsEventGroupIds.EmergencyManagement)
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
      var sb = new StringBuilder("EmControlsChangedV1Notification(");
      sb.Append($"SubcmdId: {SubcmdId}");
      sb.Append($", Length: {Length}");
      sb.Append($", Inhibit: {Inhibit}");
      sb.Append($", Force: {Force}");
      sb.Append(")");

      return sb.ToString();
    }
  }
}
