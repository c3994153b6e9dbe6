using System;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.Translators;

namespace PRINOZO.TeldeLia.Parameters.Translators.StringEncoding
{
  /// <summary>
  /// Create a <see cref="string"/> from a uint32 where each byte is considered
  /// a separate character.
  /// </summary>
  public class PackedCharTranslator : CustomTranslator<uint, string>
  {
    private readonly Encoding _textEncoding;

    /// <summary>
    /// Instantiates a new instance of the <see cref="PackedCharTranslator"/> class
    /// with an optionally defined text encoding. Default to ASCII.
    /// </summary>
    /// <param name="textEncoding"></param>
    public PackedCharTranslator(Encoding textEncoding = null)
    {
      _textEncoding = textEncoding ?? Encoding.ASCII;
    }

    /// <inheritdoc />
    public override string Deserialize(uint src)
    {
      // The most significant byte becomes the first character; for example 0x41424344 reads as
      // "ABCD".
      byte[] bytes = src.ToBigEndianBytes(4);
      // Trailing and leading spaces and NUL padding are removed, so a value shorter than four
      // characters comes back without filler, and zero gives an empty string.
      return _textEncoding.GetString(bytes).Trim().Trim('\0');
    }

#pragma warning disable CA1307
    /// <inheritdoc />
    public override uint Serialize(string src)
    {
      var data = new byte[4];
      // No more than four characters are encoded, one per byte of the uint.
      string substring = src.Length > 4 ? src.Substring(0, 4) : src;
      byte[] encodedData = _textEncoding.GetBytes(substring);
      // The bytes are reversed so that the little-endian BitConverter below puts the first
      // character in the most significant byte, mirroring Deserialize. On a big-endian host the
      // order would differ.
      byte[] reversedData = encodedData.Reverse().ToArray();
      // Short input is zero-padded in the low bytes; for example "AB" gives 0x41420000. A
      // multi-byte encoding can produce more than four bytes, and only the first four reversed
      // bytes are kept.
      Array.Copy(reversedData, data, Math.Min(reversedData.Length, 4));
      return BitConverter.ToUInt32(data, 0);
    }
#pragma warning restore CA1307

    /// <inheritdoc />
    public override int? OverrideElementCount => 1;
  }
}
