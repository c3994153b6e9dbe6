/*
 * Builds and parses a two-byte request whose reply carries no payload. ClearExceptionAsync calls
 * CreateCommand, which throws when the capability set from the constructor lacks index 8.
 * Otherwise it sends the bytes from ToBytes with the programming-lock flag set to false. FromBytes
 * checks the same two header bytes and returns whatever follows them.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using PRINOZO.Common.Logging;
  using PRINOZO.FCP.Protocols.Piccolo;
  using PRINOZO.FCP.Protocols.Piccolo.Commands;
  using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
  using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

  internal class SysClearExceptionV1Command : ISysClearExceptionV1Command, IIsSupportedCommand
  {
    public const int CapabilityBitIndex = 8;
    public static byte ServiceId { get; } = 0x02;
    public static byte CmdId { get; } = 0x10;
    public static byte SubcmdId { get; } = 0x08;

    public bool IsSupported { get; }
    private readonly bool _isProgrammingLockRequired = false;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    public SysClearExceptionV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      // Evaluated once at construction, so every CreateCommand call throws while index 8 is absent
      // from the set.
      IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task ClearExceptionAsync()
    {
      var command = CreateCommand();
      _logger?.Debug("Executing SysClearExceptionV1()");
      // CancellationToken.None is passed, so the request cannot be cancelled through this method.
      return _commandProcessor.ExecuteCommandAsync(command,CancellationToken.None);
    }
    public IPiccoloCommand<INullResponse> CreateCommand()
    {
      if (!IsSupported)
      {
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      _logger?.Debug("Creating SysClearExceptionV1()");
      return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired);
    }

    public static IReadOnlyList<byte> ToBytes()
    {
      // The payload is 0x10 then 8, and 8 equals SubcmdId 0x08, so FromBytes accepts what this
      // method writes.
      return new List<byte>{CmdId, CapabilityBitIndex};
    }

    /// <summary>
    /// The first two bytes are read without checking Count, so the input must hold at least two
    /// bytes. Anything after them comes back as remainingBytes, and otherwise EmptyByteArray is
    /// returned.
    /// </summary>
    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes.Array[bytes.Offset] != CmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      }

      if (bytes.Array[bytes.Offset+1] != SubcmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      }

      remainingBytes = bytes.Count > 2
                         ? bytes.Skip(2)
                         : EmptyByteArray;
    }
  }
}
