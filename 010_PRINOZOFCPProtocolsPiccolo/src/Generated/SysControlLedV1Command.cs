/*
 * Builds, encodes and decodes a device request carrying twelve LED settings, answered by a
 * one-byte status code. ControlLedAsync calls CreateCommand, which throws when the capability set
 * lacks index 60. CreateCommand also range-checks the duty-cycle and intensity bytes and wraps the
 * 19-byte payload from ToBytes in a command. That command sends its reply through ResponseDecoder
 * to the static DecodeResponseFromAid. FromBytes reverses ToBytes, turning any field missing from
 * short input into 0.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.Common.Logging;
  using PRINOZO.FCP.Protocols.Piccolo;
  using PRINOZO.FCP.Protocols.Piccolo.Commands;
  using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
  using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

  internal class SysControlLedV1Command : ISysControlLedV1Command, IIsSupportedCommand
  {
    public const int CapabilityBitIndex = 60;
    public static byte ServiceId { get; } = 0x02;
    public static byte CmdId { get; } = 0x10;
    public static byte SubcmdId { get; } = 0x22;

    public bool IsSupported { get; }
    private readonly bool _isProgrammingLockRequired = false;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    public SysControlLedV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      // Computed once, so CreateCommand throws for every call while index 60 is absent.
      IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    /// <summary>
    /// The command is built before logging, so an unsupported command or a percentage above 100
    /// throws synchronously before "Executing" is logged.
    /// </summary>
    public Task<SysErrorCodes> ControlLedAsync(LedFunctions function, uint duration, ushort period, PrimaryLedTypes primaryLed, byte primaryLedDutyCycle, byte primaryLedMaxIntensity, LedPatterns primaryLedPattern, byte alternatePrimaryLedDutyCycle, SecondaryLedTypes secondaryLed, byte secondaryLedDutyCycle, byte secondaryLedMaxIntensity, LedPatterns secondaryLedPattern)
    {
      var command = CreateCommand(function,duration,period,primaryLed,primaryLedDutyCycle,primaryLedMaxIntensity,primaryLedPattern,alternatePrimaryLedDutyCycle,secondaryLed,secondaryLedDutyCycle,secondaryLedMaxIntensity,secondaryLedPattern);
      _logger?.Debug($"Executing SysControlLedV1(function: {nameof(LedFunctions)}.{function}, duration: {duration}, period: {period}, primaryLed: {nameof(PrimaryLedTypes)}.{primaryLed}, primaryLedDutyCycle: {primaryLedDutyCycle}, primaryLedMaxIntensity: {primaryLedMaxIntensity}, primaryLedPattern: {nameof(LedPatterns)}.{primaryLedPattern}, alternatePrimaryLedDutyCycle: {alternatePrimaryLedDutyCycle}, secondaryLed: {nameof(SecondaryLedTypes)}.{secondaryLed}, secondaryLedDutyCycle: {secondaryLedDutyCycle}, secondaryLedMaxIntensity: {secondaryLedMaxIntensity}, secondaryLedPattern: {nameof(LedPatterns)}.{secondaryLedPattern})");
      // CancellationToken.None is passed, so the request cannot be cancelled through this method.
      return _commandProcessor.ExecuteCommandAsync(command,CancellationToken.None);
    }

    /// <summary>
    /// Instance wrapper binding this command's logger, so the decoder can be passed as a delegate.
    /// </summary>
    private SysErrorCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }

    /// <summary>
    /// The reply starts with a length byte and must hold at least length + 1 bytes. The status code
    /// is the byte after the length, or 0 when only the length byte arrived. For 01 00 07 the
    /// length is 1, the code is 0, and the trailing 07 comes back as remainingBytes.
    /// </summary>
    public static SysErrorCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger=null)
    {
      if (responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SysControlLedV1");
      }
      if (responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysControlLedV1");
      }
      var length = (byte)responseFromAid.Array[responseFromAid.Offset+0];
      if (responseFromAid.Count < length + 1)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for SysControlLedV1");
      }
      var returnCode = (SysErrorCodes)(responseFromAid.Count >= 2 ? (int)responseFromAid.Array[responseFromAid.Offset+1] : 0);

      logger?.Debug($"Decoded SysControlLedV1Response(returnCode: {nameof(SysErrorCodes)}.{returnCode})");

      remainingBytes = responseFromAid.Count > Math.Max(1, length + 1)
                         ? responseFromAid.Skip(Math.Max(1, length + 1))
                         : EmptyByteArray;
      return returnCode;
    }
    public IPiccoloCommand<SysErrorCodes> CreateCommand(LedFunctions function, uint duration, ushort period, PrimaryLedTypes primaryLed, byte primaryLedDutyCycle, byte primaryLedMaxIntensity, LedPatterns primaryLedPattern, byte alternatePrimaryLedDutyCycle, SecondaryLedTypes secondaryLed, byte secondaryLedDutyCycle, byte secondaryLedMaxIntensity, LedPatterns secondaryLedPattern)
    {
      if (!IsSupported)
      {
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      // The duration and period checks span the full ranges of their types. Only the five
      // duty-cycle and intensity bytes can be rejected, and only when above 100.
      duration.ThrowIfOutOfBounds(nameof(duration), 0U, uint.MaxValue);
      period.ThrowIfOutOfBounds(nameof(period), 0, 65535);
      primaryLedDutyCycle.ThrowIfOutOfBounds(nameof(primaryLedDutyCycle), 0, 100);
      primaryLedMaxIntensity.ThrowIfOutOfBounds(nameof(primaryLedMaxIntensity), 0, 100);
      alternatePrimaryLedDutyCycle.ThrowIfOutOfBounds(nameof(alternatePrimaryLedDutyCycle), 0, 100);
      secondaryLedDutyCycle.ThrowIfOutOfBounds(nameof(secondaryLedDutyCycle), 0, 100);
      secondaryLedMaxIntensity.ThrowIfOutOfBounds(nameof(secondaryLedMaxIntensity), 0, 100);
      _logger?.Debug($"Creating SysControlLedV1(function: {nameof(LedFunctions)}.{function}, duration: {duration}, period: {period}, primaryLed: {nameof(PrimaryLedTypes)}.{primaryLed}, primaryLedDutyCycle: {primaryLedDutyCycle}, primaryLedMaxIntensity: {primaryLedMaxIntensity}, primaryLedPattern: {nameof(LedPatterns)}.{primaryLedPattern}, alternatePrimaryLedDutyCycle: {alternatePrimaryLedDutyCycle}, secondaryLed: {nameof(SecondaryLedTypes)}.{secondaryLed}, secondaryLedDutyCycle: {secondaryLedDutyCycle}, secondaryLedMaxIntensity: {secondaryLedMaxIntensity}, secondaryLedPattern: {nameof(LedPatterns)}.{secondaryLedPattern})");
      // The programming-lock flag here is false.
      return new ExtendedPacketizationPiccoloCommand<SysErrorCodes>((PiccoloServiceType)ServiceId, ToBytes(function, duration, period, primaryLed, primaryLedDutyCycle, primaryLedMaxIntensity, primaryLedPattern, alternatePrimaryLedDutyCycle, secondaryLed, secondaryLedDutyCycle, secondaryLedMaxIntensity, secondaryLedPattern), this._isProgrammingLockRequired, ResponseDecoder);
    }

    /// <summary>
    /// Enum arguments are cast to int and written as a single byte, and duration and period are
    /// written big-endian. After the header this gives function (1), duration (4), period (2), then
    /// nine one-byte fields.
    /// </summary>
    public static IReadOnlyList<byte> ToBytes(LedFunctions function, uint duration, ushort period, PrimaryLedTypes primaryLed, byte primaryLedDutyCycle, byte primaryLedMaxIntensity, LedPatterns primaryLedPattern, byte alternatePrimaryLedDutyCycle, SecondaryLedTypes secondaryLed, byte secondaryLedDutyCycle, byte secondaryLedMaxIntensity, LedPatterns secondaryLedPattern)
    {
      // The third byte 0x10 (16) counts the argument bytes that follow, and FromBytes uses it to
      // find where the payload ends. If a field's size changes, this constant must change with it.
      var data = new List<byte>{CmdId, SubcmdId, 0x10};
      data.AddRange(((int)function).ToBigEndianBytes(1));
      data.AddRange(duration.ToBigEndianBytes(4));
      data.AddRange(period.ToBigEndianBytes(2));
      data.AddRange(((int)primaryLed).ToBigEndianBytes(1));
      data.Add(primaryLedDutyCycle);
      data.Add(primaryLedMaxIntensity);
      data.AddRange(((int)primaryLedPattern).ToBigEndianBytes(1));
      data.Add(alternatePrimaryLedDutyCycle);
      data.AddRange(((int)secondaryLed).ToBigEndianBytes(1));
      data.Add(secondaryLedDutyCycle);
      data.Add(secondaryLedMaxIntensity);
      data.AddRange(((int)secondaryLedPattern).ToBigEndianBytes(1));
      return data;
    }

    /// <summary>
    /// The last six fields come back in a nested tuple named Others.
    /// </summary>
    public static (byte Length, LedFunctions Function, uint Duration, ushort Period, PrimaryLedTypes PrimaryLed, byte PrimaryLedDutyCycle, byte PrimaryLedMaxIntensity, (LedPatterns PrimaryLedPattern, byte AlternatePrimaryLedDutyCycle, SecondaryLedTypes SecondaryLed, byte SecondaryLedDutyCycle, byte SecondaryLedMaxIntensity, LedPatterns SecondaryLedPattern) Others) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes.Array[bytes.Offset] != CmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      }

      if (bytes.Array[bytes.Offset+1] != SubcmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      }

      // Only the low five bits of the length byte count, so 0x10 reads as 16 and 0x30 also reads
      // as 16.
      var length = (byte)(bytes.Array[bytes.Offset + 2] & 0x1F);
      // Each field is read only when bytes.Count reaches past its offset, and otherwise becomes 0.
      // For example, input cut off after the period yields zero LED types, patterns and cycles.
      var function = (LedFunctions)(bytes.Count >= 4? (int)bytes.Array[bytes.Offset+3] : 0);
      var duration = bytes.Count < 8 ? 0 : ((IReadOnlyList<byte>)bytes).GetUInt32(4, true);
      var period = bytes.Count < 10 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(8, true);
      var primaryLed = (PrimaryLedTypes)(bytes.Count >= 11 ? (int)bytes.Array[bytes.Offset+10] : 0);
      // Duty-cycle and intensity bytes keep only their low seven bits, so 0xE4 reads as 100
      // (0x64).
      var primaryLedDutyCycle = bytes.Count < 12 ? (byte)0 : (byte)(bytes.Array[bytes.Offset + 11] & 0x7F);
      var primaryLedMaxIntensity = bytes.Count < 13 ? (byte)0 : (byte)(bytes.Array[bytes.Offset + 12] & 0x7F);
      var primaryLedPattern = (LedPatterns)(bytes.Count >= 14 ? (int)bytes.Array[bytes.Offset+13] : 0);
      var alternatePrimaryLedDutyCycle = bytes.Count < 15 ? (byte)0 : (byte)(bytes.Array[bytes.Offset + 14] & 0x7F);
      var secondaryLed = (SecondaryLedTypes)(bytes.Count >= 16 ? (int)bytes.Array[bytes.Offset+15] : 0);
      var secondaryLedDutyCycle = bytes.Count < 17 ? (byte)0 : (byte)(bytes.Array[bytes.Offset + 16] & 0x7F);
      var secondaryLedMaxIntensity = bytes.Count < 18 ? (byte)0 : (byte)(bytes.Array[bytes.Offset + 17] & 0x7F);
      var secondaryLedPattern = (LedPatterns)(bytes.Count >= 19 ? (int)bytes.Array[bytes.Offset+18] : 0);

      // The payload ends at length + 3, which is 19 bytes for the 16 written by ToBytes. Anything
      // after that is returned as remainingBytes.
      remainingBytes = bytes.Count > length + 3
                         ? bytes.Skip(length + 3)
                         : EmptyByteArray;
      return (length, function, duration, period, primaryLed, primaryLedDutyCycle, primaryLedMaxIntensity, (primaryLedPattern, alternatePrimaryLedDutyCycle, secondaryLed, secondaryLedDutyCycle, secondaryLedMaxIntensity, secondaryLedPattern));
    }
  }
}
