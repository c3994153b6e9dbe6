/*
 * Holds the decoded extended package-info reply: a length byte, a four-byte sequence number, a
 * four-byte DFU id and a two-byte control-parcel count. The constructor calls the static
 * FromBytes, stores the values, and keeps the slice the record occupied for GetBytes and ToString.
 * ToBytes encodes the eleven-byte form. FromBytes still accepts the shorter nine-byte form, in
 * which case the count is zero.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  #region CmdIds

  public class DfuGetPackageInfoV1aResponse : IDfuGetPackageInfoV1aResponse
  {
    public byte Length { get; }
    public uint SequenceNumber { get; }
    public uint DfuId { get; }
    public ushort ControlParcelCount { get; }

    private readonly ArraySegment<byte> _rawBytes;

    public DfuGetPackageInfoV1aResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
      (byte length, uint sequenceNumber, uint dfuId, ushort controlParcelCount) = FromBytes(rawBytes, out remainingBytes);
      // When bytes follow the record, the kept slice stops where remainingBytes begins. Otherwise
      // the whole input is kept.
      _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
      SequenceNumber = sequenceNumber;
      DfuId = dfuId;
      ControlParcelCount = controlParcelCount;
      SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0, uint.MaxValue);
      DfuId.ThrowIfOutOfBounds(nameof(DfuId), 0, uint.MaxValue);
      ControlParcelCount.ThrowIfOutOfBounds(nameof(ControlParcelCount), 0, ushort.MaxValue);
    }

    #region Builder

    public static IReadOnlyList<byte> ToBytes(uint sequenceNumber, uint dfuId, ushort controlParcelCount)
    {

      List<byte> result = new List<byte>();
      // 10 is 4 + 4 + 2 bytes after the length byte, so ToBytes emits 11 bytes.
      byte length = 10; // Constant
      result.Add(length); 
      result.AddRange(sequenceNumber.ToBigEndianBytes(4));
      result.AddRange(dfuId.ToBigEndianBytes(4));
      result.AddRange(controlParcelCount.ToBigEndianBytes(2));

      // The 11-byte record already exceeds 9, so no zero padding is appended.
      if (result.Count < 9)
      {
        result.AddRange(new byte[9 - result.Count]);
      }

      return result;
    }


    public static (byte length, uint sequenceNumber, uint dfuId, ushort controlParcelCount) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      const int MinSizeInBytes = 9;

      // Only 9 bytes are required, and a length byte of 8 passes the next check, so a record
      // without the count field still decodes.
      if (bytes.Count < MinSizeInBytes)
      {
        throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DfuGetPackageInfoV1a");
      }

      byte thisLength = bytes.Array[bytes.Offset];
      // For example, length 10 needs at least 11 bytes, so a 10-byte segment throws here.
      if (thisLength < 8 || bytes.Count < thisLength + 1)
      {
        throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DfuGetPackageInfoV1a");
      }

      uint sequenceNumber = bytes.Count < 5 ? 0 : bytes.GetUInt32(1);
      uint dfuId = bytes.Count < 9 ? 0 : bytes.GetUInt32(5);
      // The count is read whenever the segment has at least 11 bytes, and is 0 otherwise. This
      // test looks at the segment size, not at the length byte.
      ushort controlParcelCount = bytes.Count < 11 ? (ushort) 0 : bytes.GetUInt16(9);

      // The record occupies the larger of 9 and length + 1 bytes. For example, length 10 in a
      // 13-byte segment leaves 2 bytes starting at index 11.
      remainingBytes = bytes.Count > Math.Max(MinSizeInBytes, (thisLength + 1)) ? bytes.Skip(Math.Max(MinSizeInBytes, (thisLength + 1))) : PiccoloProtocolExtensions.EmptyByteArray;
      return (thisLength, sequenceNumber, dfuId, controlParcelCount);
    }

    #endregion Builder

    #region Class Helper Methods
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder($"{nameof(DfuGetPackageInfoV1aResponse)}(");
      sb.Append($"{nameof(Length)}: {Length}");
      sb.Append($", {nameof(SequenceNumber)}: {SequenceNumber}");
      sb.Append($", {nameof(DfuId)}: {DfuId}");
      sb.Append($", {nameof(ControlParcelCount)}: {ControlParcelCount}");
      sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

      sb.Append(")");
      return sb.ToString();
    }

    // Auto-generated helper function
    public IReadOnlyList<byte> GetBytes()
    {
      return _rawBytes;
    }
    #endregion Class Helper Methods
  }
  #endregion CmdIds
}
