namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.FCP.Protocols.Piccolo;

  internal class EmFallPlusAlertV1Notification : IEmFallPlusAlertV1Notification
  {
    private readonly IReadOnlyList<byte> _rawBytes;

    /// <summary>
    /// EmFallPlusAlertV1Notification
    /// </summary>
    public EmFallPlusAlertV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
      var results = FromBytes(rawBytes, out remainingBytes);

      // The Offset of the remainder is used as the count of bytes belonging to this frame, and
      // only those are copied. When no bytes remain, the input list is kept as is.
      this._rawBytes = remainingBytes.Count > 0
        ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), offset: 0, count: remainingBytes.Offset)
        : rawBytes;

      this.XAxis = results.xAxis;

      this.YAxis = results.yAxis;

      this.ZAxis = results.zAxis;

      // Each decoded axis must fall between -16 and 15.99951171875, the range also passed to the
      // encoder.
      this.XAxis.ThrowIfOutOfBounds(nameof(this.XAxis), (double)-16, (double)15.99951171875);

      this.YAxis.ThrowIfOutOfBounds(nameof(this.YAxis), (double)-16, (double)15.99951171875);

      this.ZAxis.ThrowIfOutOfBounds(nameof(this.ZAxis), (double)-16, (double)15.99951171875);
    }

    public byte Length { get; }

    public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.EmergencyManagement;

    public static byte SubcmdId { get; } = 11;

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
      result.Add(11);

      // Length
      byte length = 6;
      // Length 6 covers the three two-byte axes, so the whole frame is nine bytes.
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

      // X, Y and Z are read from offsets 3, 5 and 7. Any axis missing from a short input becomes
      // 0; a seven-byte input, for example, gives X and Y but Z 0.
      double xAxis = bytes.Count < (3 + 2) ? (double)0 : bytes.GetDoubleFromFixedPointBytes(3, minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11);

      double yAxis = bytes.Count < (5 + 2) ? (double)0 : bytes.GetDoubleFromFixedPointBytes(5, minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11);

      double zAxis = bytes.Count < (7 + 2) ? (double)0 : bytes.GetDoubleFromFixedPointBytes(7, minimumValue: -16, maximumValue: 15.99951171875, isSigned: true, totalIntegerBits: 4, totalFractionalBits: 11);

      // The frame ends 3 bytes past the value of the length byte. With length 6 and a 12-byte
      // input, the three bytes from offset 9 are left over.
      remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

      return (length, xAxis, yAxis, zAxis);
    }

    public static bool CanDeserialize(IPiccoloEventNotification notification)
    {
      if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement)
      {
        return false;
      }

      if (notification.EventId != EmFallPlusAlertV1Notification.SubcmdId)
      {
        return false;
      }

      // Seven argument bytes must be present, one more than the six bytes of axis data.
      if (notification.ArgumentBytes.Count < 7)
      {
        return false;
      }

      return true;
    }

    public static bool CanDeserialize(IReadOnlyList<byte> bytes)
    {
      // Nine bytes holds the header plus all three axes, so a buffer passing here is decoded in
      // full.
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
      var sb = new StringBuilder("EmFallPlusAlertV1Notification(");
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
