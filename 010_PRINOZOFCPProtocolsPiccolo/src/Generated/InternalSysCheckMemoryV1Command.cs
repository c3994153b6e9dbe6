/*
 * Builds, encodes and decodes a device request that returns a two-byte CRC over a memory range.
 * CheckMemoryAsync calls CreateCommand, which throws when the capability set given to the
 * constructor lacks index 18. CreateCommand also validates the arguments and wraps the 11-byte
 * payload from ToBytes in a command. That command parses its reply with ResponseDecoder, which
 * forwards to the static DecodeResponseFromAid. FromBytes reads the same payload layout back,
 * checking the two header bytes first.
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

  internal class InternalSysCheckMemoryV1Command : IInternalSysCheckMemoryV1Command, IIsSupportedCommand
  {
    public const int CapabilityBitIndex = 18;
    public static byte ServiceId { get; } = 0x02;
    public static byte CmdId { get; } = 0x10;
    public static byte SubcmdId { get; } = 0x12;

    public bool IsSupported { get; }
    private readonly bool _isProgrammingLockRequired = true;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    public InternalSysCheckMemoryV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      // Computed once here, so every later CreateCommand call throws when the set lacks index 18.
      IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    /// <summary>
    /// The command is created before logging, so an unsupported command or a zero length throws
    /// synchronously and nothing logs "Executing".
    /// </summary>
    public Task<ushort> CheckMemoryAsync(MemoryTargetIdsV1 spaceId, uint length, uint address)
    {
      var command = CreateCommand(spaceId,length,address);
      _logger?.Debug($"Executing SysCheckMemoryV1(spaceId: {nameof(MemoryTargetIdsV1)}.{spaceId}, length: {length}, address: {address})");
      // CancellationToken.None is passed, so the request cannot be cancelled through this method.
      return _commandProcessor.ExecuteCommandAsync(command,CancellationToken.None);
    }

    /// <summary>
    /// Instance wrapper that binds this command's logger, so the decoder can be handed to the
    /// command object as a delegate.
    /// </summary>
    private ushort ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }

    /// <summary>
    /// Needs at least two bytes, and the first two become the CRC. Anything after them is handed
    /// back as remainingBytes, so a three-byte reply returns its last byte there, while exactly two
    /// bytes give EmptyByteArray.
    /// </summary>
    public static ushort DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger=null)
    {
      if (responseFromAid.Count < 2)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SysCheckMemoryV1");
      }
      if (responseFromAid.Count < 2)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysCheckMemoryV1");
      }
      var crc = ((IReadOnlyList<byte>)responseFromAid).GetUInt16(0, true);

      logger?.Debug($"Decoded SysCheckMemoryV1Response(crc: {crc})");

      remainingBytes = responseFromAid.Count > 2
                         ? responseFromAid.Skip(2)
                         : EmptyByteArray;
      return crc;
    }
    public IPiccoloCommand<ushort> CreateCommand(MemoryTargetIdsV1 spaceId, uint length, uint address)
    {
      if (!IsSupported)
      {
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      // A length of 0 is rejected; the address check accepts every uint.
      length.ThrowIfOutOfBounds(nameof(length), 1U, uint.MaxValue);
      address.ThrowIfOutOfBounds(nameof(address), 0U, uint.MaxValue);
      _logger?.Debug($"Creating SysCheckMemoryV1(spaceId: {nameof(MemoryTargetIdsV1)}.{spaceId}, length: {length}, address: {address})");
      // The programming-lock flag passed here is true, unlike the other two commands in these
      // files, which pass false.
      return new ExtendedPacketizationPiccoloCommand<ushort>((PiccoloServiceType)ServiceId, ToBytes(spaceId, length,address), this._isProgrammingLockRequired, ResponseDecoder);
    }

    /// <summary>
    /// The layout is 0x10, then 18 (the same value as SubcmdId 0x12), one byte of spaceId, then
    /// length and address as four big-endian bytes each, 11 bytes in total. For example, a length
    /// of 256 encodes as 00 00 01 00.
    /// </summary>
    public static IReadOnlyList<byte> ToBytes(MemoryTargetIdsV1 spaceId, uint length, uint address)
    {
      var data = new List<byte>{CmdId, CapabilityBitIndex};
      data.AddRange(((int)spaceId).ToBigEndianBytes(1));
      data.AddRange(length.ToBigEndianBytes(4));
      data.AddRange(address.ToBigEndianBytes(4));
      return data;
    }

    /// <summary>
    /// Offsets 0, 1, 2, 3 and 7 are read directly, so the input must hold at least 11 bytes. Bytes
    /// past the eleventh come back as remainingBytes.
    /// </summary>
    public static (MemoryTargetIdsV1 SpaceId, uint Length, uint Address) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes.Array[bytes.Offset] != CmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      }

      if (bytes.Array[bytes.Offset+1] != SubcmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      }

      var spaceId = (MemoryTargetIdsV1)bytes.Array[bytes.Offset+2];
      var length = ((IReadOnlyList<byte>)bytes).GetUInt32(3, true);
      var address = ((IReadOnlyList<byte>)bytes).GetUInt32(7, true);

      remainingBytes = bytes.Count > 11
                         ? bytes.Skip(11)
                         : EmptyByteArray;
      return (spaceId, length, address);
    }
  }
}
