namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.Common.Logging;
  using PRINOZO.FCP.Protocols.Piccolo.Commands;
  using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

  /// <summary>
  /// This command requests the peer to write a parcel.
  /// </summary>
  internal class InternalDfuWriteParcelV1Command : IInternalDfuWriteParcelV1Command, IIsSupportedCommand
  {
    /// <summary>
    /// Capability support BitIndex
    /// </summary>
    public const int CapabilityBitIndex = 7;

    private readonly bool _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    public bool IsSupported { get; }

    public static byte ServiceId { get; } = 2;

    public static byte CmdId { get; } = 26;

    public static byte SubcmdId { get; } = 7;

    /// <summary>
    /// InternalDfuWriteParcelV1
    /// </summary>
    /// <param name="commandProcessor">The Piccolo Command Processor to use to send/receive Piccolo commands</param>
    /// <param name="capabilities">The Command Capabilities used to determine of the command is supported.</param>
    /// <param name="logger">The optional logger for this command</param>
    public InternalDfuWriteParcelV1Command(
      IPiccoloCommandProcessor commandProcessor,
      ISet<int> capabilities,
      ICategorizedLogger logger)
    {
      this._commandProcessor = commandProcessor;
      this._logger = logger;
      // Support is computed once here, so later changes to the capability set do not affect this
      // instance.
      this.IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public System.Threading.Tasks.Task<DfuErrors> WriteParcelAsync(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc)
    {
      // CreateCommand runs before the debug log, so its checks, including the null check on
      // parcelData, throw before ToHexString reads the data.
      var cmd = this.CreateCommand(parcelSize, parcelType, sequenceNumber, parcelData, crc);
      this._logger?.Debug($"Executing DfuWriteParcelV1(parcelSize: DfuParcelSizes.{parcelSize}, parcelType: DfuParcelTypes.{parcelType}, sequenceNumber: {sequenceNumber}, parcelData: {parcelData.ToHexString(" ")}, crc: {crc})");
      return this._commandProcessor.ExecuteCommandAsync(cmd);
    }

    private DfuErrors ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
    }

    public static DfuErrors DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = default)
    {
      // The reply must hold at least the return-code byte, which is read straight from the
      // underlying array at the segment's Offset.
      if (responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to DfuWriteParcelV1");
      }

      if (responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for DfuWriteParcelV1");
      }

      // return_code

      var returnCode = (DfuErrors)responseFromAid.Array![responseFromAid.Offset];

      logger?.Debug($"Decoded DfuWriteParcelV1Response(returnCode: DfuErrors.{returnCode})");

      // Bytes after the return code are handed back as the remainder. A one-byte reply leaves the
      // shared empty array.
      remainingBytes = responseFromAid.Count > 1
        ? responseFromAid.Skip(1)
        : PiccoloProtocolExtensions.EmptyByteArray;

      return returnCode;
    }

    public IPiccoloCommand<DfuErrors> CreateCommand(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc)
    {
      if (!IsSupported)
      {
        throw new PiccoloProtocolCommandException($"Command not supported");
      }

      // The sequence number is sent in three bytes, so it must lie in 0 to 16777215 (2^24 - 1).
      sequenceNumber.ThrowIfOutOfBounds(nameof(sequenceNumber), 0, 16777215);
      parcelData.ThrowIfNull(nameof(parcelData));

      // Each parcel size maps to a fixed byte count, and the data must match it exactly. For
      // example, ParcelSize64 needs 64 bytes, and 60 bytes are rejected.
      var expectedparcelDataLength =
        parcelSize switch
        {
          DfuParcelSizes.ParcelSize16 => 16,
          DfuParcelSizes.ParcelSize32 => 32,
          DfuParcelSizes.ParcelSize64 => 64,
          DfuParcelSizes.ParcelSize128 => 128,
          DfuParcelSizes.ParcelSize256 => 256,
          _ => throw new ArgumentException(nameof(parcelSize), FormattableString.Invariant($"Unexpected value {parcelSize}"))
        };
      if (parcelData.Count != expectedparcelDataLength)
      {
        throw new ArgumentOutOfRangeException(nameof(parcelData), FormattableString.Invariant($"Invalid data length of '{parcelData.Count}'. Length can only be 16 or 32 or 64 or 128 or 256 bytes."));
      }

      crc.ThrowIfOutOfBounds(nameof(crc), (ushort)0, (ushort)65535);

      this._logger?.Debug($"Creating DfuWriteParcelV1(parcelSize: DfuParcelSizes.{parcelSize}, parcelType: DfuParcelTypes.{parcelType}, sequenceNumber: {sequenceNumber}, parcelData: {parcelData.ToHexString(" ")}, crc: {crc})");

      // ResponseDecoder is supplied as the reply parser, so decoding logs through this instance's
      // logger.
      return
        new ExtendedPacketizationPiccoloCommand<DfuErrors>(
          (PiccoloServiceType)ServiceId,
          ToBytes(parcelSize, parcelType, sequenceNumber, parcelData, crc),
          this._isProgrammingLockRequired,
          this.ResponseDecoder);
    }

    public static IReadOnlyList<byte> ToBytes(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc)
    {
      var result = new List<byte>();
      result.Add(CmdId);
      result.Add(SubcmdId);

      // Selector

      byte selector = 0;
      // Parcel size goes into the low bits and parcel type is shifted into bit 7. These match the
      // masks FromBytes applies, 0b111 and 0b1000_0000.
      selector |= (byte)parcelSize;
      selector |= (byte)((byte)parcelType << 7);
      result.Add(selector);

      // Reserved

      result.Add(0);

      // Sequence Number

      result.AddRange(sequenceNumber.ToBigEndianBytes(3));

      // parcelData

      var expectedparcelDataLength =
        parcelSize switch
        {
          DfuParcelSizes.ParcelSize16 => 16,
          DfuParcelSizes.ParcelSize32 => 32,
          DfuParcelSizes.ParcelSize64 => 64,
          DfuParcelSizes.ParcelSize128 => 128,
          DfuParcelSizes.ParcelSize256 => 256,
          _ => throw new ArgumentException(nameof(parcelSize), FormattableString.Invariant($"Unexpected value {parcelSize}"))
        };
      // ToBytes repeats the length check because it is public and can be called without going
      // through CreateCommand.
      if (parcelData.Count != expectedparcelDataLength)
      {
        throw new ArgumentOutOfRangeException(nameof(parcelData), FormattableString.Invariant($"Invalid data length of '{parcelData.Count}'. Length can only be 16 or 32 or 64 or 128 or 256 bytes."));
      }

      // The bytes before this point are command, sub-command, selector, reserved zero and a
      // three-byte sequence number. Parcel data therefore starts at offset 7 and is followed by
      // the two-byte big-endian CRC.
      result.AddRange(parcelData);

      // Padding - Added for aligning CRC to memory boundary.

      if (result.Count < 23) // filling-sub-array byte size
      {
        result.AddRange(new byte[23 - result.Count]);
      }

      // CRC

      result.AddRange(crc.ToBigEndianBytes(2));

      return result;
    }

    public static (DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      // The header bytes are read through the segment's Array and Offset without a count check.
      if (bytes.Array![bytes.Offset] != CmdId)
      {
        throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
      }

      if (bytes.Array![bytes.Offset + 1] != SubcmdId)
      {
        throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
      }

      // selector

      var selector = (DfuParcelSizes)(byte)(bytes.Array![bytes.Offset + 2] & 0b_0000_0111);
      var parcelType = (DfuParcelTypes)(byte)((bytes.Array![bytes.Offset + 2] & 0b_1000_0000) >> 7);

      // sequenceNumber

      var sequenceNumber = bytes.GetUInt24(4, isBigEndian: true);

      // parcelData

      var expectedparcelDataLength =
        selector switch
        {
          DfuParcelSizes.ParcelSize16 => 16,
          DfuParcelSizes.ParcelSize32 => 32,
          DfuParcelSizes.ParcelSize64 => 64,
          DfuParcelSizes.ParcelSize128 => 128,
          DfuParcelSizes.ParcelSize256 => 256,
          _ => throw new ArgumentException("parcelSize", FormattableString.Invariant($"Unexpected value {selector}"))
        };
      // Data is taken from offset 7 for the expected length. A short input yields fewer bytes, and
      // that case is rejected below.
      var parcelData = bytes.TakeRange(7, 7 + expectedparcelDataLength).ToArray();
      if (parcelData.Length < expectedparcelDataLength)
      {
        throw new ArgumentOutOfRangeException(nameof(parcelData), FormattableString.Invariant($"Bytes count is less than expected array length expectedparcelDataLength."));
      }

      // crc

      var crc = bytes.GetUInt16(7 + parcelData.Length, isBigEndian: true);

      // A 16-byte parcel makes a 25-byte frame: 7 header bytes, 16 data bytes and 2 CRC bytes.
      // Anything after byte 25 is returned as the remainder.
      remainingBytes = bytes.Count > 9 + parcelData.Length ? bytes.Skip(9 + parcelData.Length) : PiccoloProtocolExtensions.EmptyByteArray;
      // The returned size comes only from the selector's low three bits, and the type only from
      // bit 7, so bits 3 to 6 are ignored.
      return (selector, parcelType, sequenceNumber, parcelData, crc);
    }
  }
}
