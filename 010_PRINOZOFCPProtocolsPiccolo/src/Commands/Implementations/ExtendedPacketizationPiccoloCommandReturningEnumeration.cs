/*
 * Decodes an enum from a reply that holds an unsigned big-endian integer of one to four bytes. The
 * length comes either from a fixed length given at construction or from a leading length byte. The
 * static decoder returns the bytes after the value as the remaining segment. It then narrows the
 * value to the enum's width and, for enums marked [Flags], passes it through Sanitize.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  public class ExtendedPacketizationPiccoloCommandReturningEnumeration<T> : PiccoloCommand, IPiccoloCommand<T>
    where T : Enum
  {
    /// <summary>
    /// More than four bytes would not fit the uint accumulator used below.
    /// </summary>
    private const int MaximumAdditionalDataLengthInBytes = 4;

    private readonly int? _fixedResponseLength;

    public ExtendedPacketizationPiccoloCommandReturningEnumeration(
      PiccoloServiceType service,
      IReadOnlyList<byte> commandBytes,
      bool isProgrammingLockRequired,
      int? responseDataLength = null)
      : base(service, commandBytes, isProgrammingLockRequired)
    {
      _fixedResponseLength = responseDataLength;
    }

    public T DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      return DecodeEnumerationResponse(responseFromAid, out remainingBytes, _fixedResponseLength);
    }

    public static T DecodeEnumerationResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, int? fixedResponseLength = null)
    {
      IReadOnlyList<byte> response = responseFromAid;

      // With no fixed length, the first byte is the length and the value follows it. A fixed
      // length means the reply holds no length byte, so the value starts at index 0.
      var length = fixedResponseLength ?? response[0];
      if (length < 1)
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned an invalid length field in response to a command: " + responseFromAid.ToHexString(" "));

      if (length > MaximumAdditionalDataLengthInBytes)
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned a length field greater than {MaximumAdditionalDataLengthInBytes} in response to a command: {responseFromAid.ToHexString(" ")}");

      var offset = fixedResponseLength.HasValue ? 0 : 1;
      var totalResponseLength = length + offset;
      if (response.Count < totalResponseLength)
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));

      uint responseValue = 0;
      // Example: reply 02 12 34 with no fixed length gives length 2, offset 1 and total 3. Byte
      // 0x34 is shifted by 0 and 0x12 by 8, giving 0x1234, and the remaining segment starts at
      // index 3.
      for (var i = totalResponseLength; i > offset; --i)
        responseValue += ((uint)response[i - 1]) << (8 * (totalResponseLength - i));

      // The remainingBytes is based on what offset is
      remainingBytes = new ArraySegment<byte>(responseFromAid.Array, totalResponseLength + responseFromAid.Offset, responseFromAid.Count - totalResponseLength);

      return ConvertResponseIntoTargetType(responseValue, length);
    }

    private static T ConvertResponseIntoTargetType(uint responseValue, int responseValueLength)
    {
      var shiftRightBy = 0;

      int shiftLeftBy;

      // Boxing a zero of the enum's underlying type lets the switch find its width in bytes. Enums
      // based on long or ulong fall to the default case and throw.
      switch (Activator.CreateInstance(Enum.GetUnderlyingType(typeof (T))))
      {
        case sbyte _:
        case byte _:
          shiftLeftBy = 1;
          break;
        case short _:
        case ushort _:
          shiftLeftBy = 2;
          break;
        case int _:
        case uint _:
          shiftLeftBy = 4;
          break;
        default:
          throw new InvalidOperationException($"Cannot infer the length of enum of type {typeof (T)}");
      }

      // A reply wider than the enum keeps its most significant bytes. For example, the four bytes
      // 0x12345678 decoded into a byte-based enum are shifted right by 24, leaving 0x12.
      if (responseValueLength > shiftLeftBy)
        shiftRightBy = (responseValueLength - shiftLeftBy) * 8;

      var sanitizedResponseValue = (T)Enum.ToObject(typeof (T), responseValue >> shiftRightBy);

      var isEnumDecoratedWithFlagsAttribute = typeof (T).GetCustomAttribute(typeof (FlagsAttribute), false) != null;
      if (isEnumDecoratedWithFlagsAttribute)
        sanitizedResponseValue = sanitizedResponseValue.Sanitize();

      return sanitizedResponseValue;
    }
  }
}
