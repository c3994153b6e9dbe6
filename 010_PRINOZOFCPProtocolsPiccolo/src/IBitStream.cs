using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// A bitstream to support un-byte-aligned H2 payloads.
  /// </summary>
  public interface IBitStream
  {
    /// <summary>
    /// A read-only byte-aligned representation of the stream
    /// </summary>
    IReadOnlyList<byte> Stream { get; }

    /// <summary>
    /// Append bits from a non-byte-aligned value.  
    /// The least significant bits of the value will be appended, e.g. 0x00ab -> "10101011"
    /// </summary>
    /// <param name="bitValues">The bits to append</param>
    /// <param name="bitCount">The valid LSBs to take from the bitValues</param>
    void AppendBits(uint bitValues, int bitCount);

    /// <summary>
    /// Append bits from a byte[] source of arbitrarily bit-aligned bytes.
    /// </summary>
    /// <param name="sourceBitValues">The Byte array from which to take bits</param>
    /// <param name="sourceStartBitIndex">The start index in whole bits</param>
    /// <param name="bitCount">The number of bits to take</param>
    void AppendBits(byte[] sourceBitValues, int sourceStartBitIndex, int bitCount);
  }
}
