/*
 * Parses and builds the emergency-management cancel-alert frame. The frame is a three-byte header
 * (group id, sub-id 8, a length byte) and has no fields of its own. The constructor runs FromBytes
 * to check the header and split off any bytes past this frame, then keeps only this frame's bytes
 * for GetBytes. The two CanDeserialize overloads let a caller test a decoded notification or a raw
 * buffer first, since FromBytes indexes the first three bytes without a count check.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.FCP.Protocols.Piccolo;

  internal class EmCancelAlertV1Notification : IEmCancelAlertV1Notification
  {
    private readonly IReadOnlyList<byte> _rawBytes;

    /// <summary>
    /// EmCancelAlertV1Notification
    /// </summary>
    public EmCancelAlertV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
      FromBytes(rawBytes, out remainingBytes);

      // The remainder's Offset is used as the number of bytes this frame spans, so only those
      // leading bytes are copied. With nothing left over, the input list is kept as given.
      this._rawBytes = remainingBytes.Count > 0
        ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), offset: 0, count: remainingBytes.Offset)
        : rawBytes;
    }

    public byte Length { get; }

    public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.EmergencyManagement;

    public static byte SubcmdId { get; } = 8;

    /// <summary>
    /// GetBytes
    /// </summary>
    public IReadOnlyList<byte> GetBytes()
    {
      return this._rawBytes;
    }

    public static IReadOnlyList<byte> ToBytes()
    {
      var result = new List<byte>();
      result.AddRange(((int)EnsEventGroupIds.EmergencyManagement).ToBigEndianBytes(1));
      result.Add(8);

      // Length
      byte length = 0;
      // ToBytes always writes length 0, so its output is exactly three bytes.
      result.Add(length);

      return result;
    }

    public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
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

      // The frame spans 3 header bytes plus the value of the length byte. With length 0 and a
      // 5-byte input, bytes 3 and 4 come back as the remainder.
      remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
    }

    public static bool CanDeserialize(IPiccoloEventNotification notification)
    {
      if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement)
      {
        return false;
      }

      if (notification.EventId != EmCancelAlertV1Notification.SubcmdId)
      {
        return false;
      }

      // An empty argument list is refused; one byte is enough.
      if (notification.ArgumentBytes.Count < 1)
      {
        return false;
      }

      return true;
    }

    public static bool CanDeserialize(IReadOnlyList<byte> bytes)
    {
      // Three bytes is the least FromBytes needs to read its header.
      if (bytes.Count < 3)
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
      var sb = new StringBuilder("EmCancelAlertV1Notification(");
      sb.Append($"SubcmdId: {SubcmdId}");
      sb.Append($", Length: {Length}");
      sb.Append(")");

      return sb.ToString();
    }
  }
}
