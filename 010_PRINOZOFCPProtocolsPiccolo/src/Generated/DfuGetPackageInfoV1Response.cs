/*
 * Holds the decoded reply to the package-info request: a length byte followed by a four-byte
 * sequence number and a four-byte DFU id. The constructor runs the static FromBytes parser, stores
 * the decoded values, and keeps the raw slice the record occupied for GetBytes and ToString.
 * ToBytes is the encoding side and produces the nine bytes that FromBytes reads back.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
#region CmdIds

  internal  class DfuGetPackageInfoV1Response : IDfuGetPackageInfoV1Response
  {
    public byte Length { get; }
    public uint SequenceNumber { get; }
    public uint DfuId { get; }

    private readonly ArraySegment<byte> _rawBytes;

    public DfuGetPackageInfoV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
      (byte length, uint sequenceNumber, uint dfuId) = FromBytes(rawBytes, out remainingBytes);
      // When bytes follow the record, the kept slice ends where remainingBytes begins. For
      // example, 12 input bytes at offset 0 with 3 left over give a 9-byte slice. With nothing
      // left over, the whole input is kept.
      _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
      SequenceNumber = sequenceNumber;
      DfuId = dfuId;
      SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0, uint.MaxValue);
      DfuId.ThrowIfOutOfBounds(nameof(DfuId), 0, uint.MaxValue);
    }

    #region Builder

    public static IReadOnlyList<byte> ToBytes(uint sequenceNumber, uint dfuId)
    {

      List<byte> result = new List<byte>();
      // The length byte counts the bytes after itself: 4 + 4 = 8, so the full record is 9 bytes.
      byte length = 8; // Constant
      result.Add(length); 
      result.AddRange(sequenceNumber.ToBigEndianBytes(4));
      result.AddRange(dfuId.ToBigEndianBytes(4));

      // The record is already 9 bytes here, so this pads only up to the 9-byte minimum that
      // FromBytes demands.
      if (result.Count < 9)
      {
        result.AddRange(new byte[9 - result.Count]);
      }

      return result;
    }


    public static (byte length, uint sequenceNumber, uint dfuId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      const int MinSizeInBytes = 9;

      // Nine bytes are the length byte plus the two four-byte fields.
      if (bytes.Count < MinSizeInBytes)
      {
        throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DfuGetPackageInfoV1");
      }

      byte thisLength = bytes.Array[bytes.Offset];
      // The length must cover at least the two four-byte fields, and the segment must hold the
      // length byte plus that many bytes. For example, a length of 20 in a 12-byte segment throws.
      if (thisLength < 8 || bytes.Count < thisLength + 1)
      {
        throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DfuGetPackageInfoV1");
      }

      uint sequenceNumber = bytes.Count < 5 ? 0 : bytes.GetUInt32(1);
      uint dfuId = bytes.Count < 9 ? 0 : bytes.GetUInt32(5);

      // Consumes the larger of 9 and length + 1 bytes, so a larger length byte skips fields this
      // layout does not read. For example, length 12 in a 16-byte segment consumes 13 bytes and
      // leaves 3.
      remainingBytes = bytes.Count > Math.Max(MinSizeInBytes, (thisLength + 1)) ? bytes.Skip(Math.Max(MinSizeInBytes, (thisLength + 1))) : PiccoloProtocolExtensions.EmptyByteArray;
      return (thisLength, sequenceNumber, dfuId);
    }

    #endregion Builder

    #region Class Helper Methods
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder($"{nameof(DfuGetPackageInfoV1Response)}(");
      sb.Append($"{nameof(Length)}: {Length}");
      sb.Append($", {nameof(SequenceNumber)}: {SequenceNumber}");
      sb.Append($", {nameof(DfuId)}: {DfuId}");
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
