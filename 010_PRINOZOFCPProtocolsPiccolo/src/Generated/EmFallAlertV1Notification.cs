namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.FCP.Protocols.Piccolo;

  internal class EmFallAlertV1Notification : IEmFallAlertV1Notification
  {
    private readonly IReadOnlyList<byte> _rawBytes;

    /// <summary>
    /// EmFallAlertV1Notification
    /// </summary>
    public EmFallAlertV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
      var results = FromBytes(rawBytes, out remainingBytes);

      // The remainder's Offset is taken as this frame's length in bytes, so just those bytes are
      // copied. When nothing remains, the original list is kept.
      this._rawBytes = remainingBytes.Count > 0
        ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), offset: 0, count: remainingBytes.Offset)
        : rawBytes;

      this.XAxis = results.xAxis;

      this.YAxis = results.yAxis;

      this.ZAxis = results.zAxis;

      // Decoded axes are checked against the same limits the encoder is given, -16 to
      // 15.99951171875.
      this.XAxis.ThrowIfOutOfBounds(nameof(this.XAxis), (double)-16, (double)15.99951171875);

      this.YAxis.ThrowIfOutOfBounds(nameof(this.YAxis), (double)-16, (double)15.99951171875);

      this.ZAxis.ThrowIfOutOfBounds(nameof(this.ZAxis), (double)-16, (double)15.99951171875);
    }

    public byte Length { get; }

    public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.EmergencyManagement;

    public static byte SubcmdId { get; } = 4;

    public double XAxis { get; }

    public double YAxis { get; }

    public double ZAxis { get; }

    /// <summary>
    /// GetBytes
    /// </summary>
    public IReadOnlyList<byte> GetBytes()
    {
      return this._rawBytes;
    }

    public static IReadOnlyList<byte> ToBytes(double xAxis, double yAxis, double zAxis)
    {
      var result = new List<byte>();
      result.AddRange(((int)EnsEventGroupIds.EmergencyManagement).ToBigEndianBytes(1));
      result.Add(4);

      // Length
      byte length = 6;
      // Length 6 counts three two-byte axis fields, making a nine-byte frame.
      result.Add(length);

      // XAxis
      result.AddRange(xAxis.ToFixedPointBytes(minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11));

      // YAxis
      result.AddRange(yAxis.ToFixedPointBytes(minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11));

      // ZAxis
      result.AddRange(zAxis.ToFixedPointBytes(minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11));

      return result;
    }

    public static (byte length, double xAxis, double yAxis, double zAxis) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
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

      // The axes sit at offsets 3, 5 and 7. An axis whose two bytes run past the end decodes as 0,
      // so a six-byte input yields X with Y and Z both 0.
      double xAxis = bytes.Count < (3 + 2) ? (double)0 : bytes.GetDoubleFromFixedPointBytes(3, minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11);

      double yAxis = bytes.Count < (5 + 2) ? (double)0 : bytes.GetDoubleFromFixedPointBytes(5, minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11);

      double zAxis = bytes.Count < (7 + 2) ? (double)0 : bytes.GetDoubleFromFixedPointBytes(7, minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11);

      // The frame covers 3 header bytes plus the length byte's value. With length 6 and an 11-byte
      // input, bytes 9 and 10 are the remainder.
      remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

      return (length, xAxis, yAxis, zAxis);
    }

    public static bool CanDeserialize(IPiccoloEventNotification notification)
    {
      if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement)
      {
        return false;
      }

      if (notification.EventId != EmFallAlertV1Notification.SubcmdId)
      {
        return false;
      }

      // Seven argument bytes are required, one more than the six axis bytes.
      if (notification.ArgumentBytes.Count < 7)
      {
        return false;
      }

      return true;
    }

    public static bool CanDeserialize(IReadOnlyList<byte> bytes)
    {
      // Nine bytes holds the header and all three axes, so FromBytes' zero defaults are never used
      // for a buffer that passes here.
      if (bytes.Count < 9)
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
      var sb = new StringBuilder("EmFallAlertV1Notification(");
      sb.Append($"SubcmdId: {SubcmdId}");
      sb.Append($", Length: {Length}");
      sb.Append($", XAxis: {XAxis}");
      sb.Append($", YAxis: {YAxis}");
      sb.Append($", ZAxis: {ZAxis}");
      sb.Append(")");

      return sb.ToString();
    }
  }
}
