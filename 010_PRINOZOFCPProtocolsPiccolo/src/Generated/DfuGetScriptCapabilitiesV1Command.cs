/*
 * Queries the set of supported script capabilities with command 26, subcommand 8 on service 2,
 * when capability bit 8 is present. GetScriptCapabilitiesAsync builds the command through
 * CreateCommand, which throws when the bit is absent, and passes it to the processor, whose task
 * yields an ISet<int>. ToBytes gives the two-byte request and FromBytes checks and strips it.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  #region CmdIds
  internal  class DfuGetScriptCapabilitiesV1Command : IDfuGetScriptCapabilitiesV1Command, IIsSupportedCommand
  {
    public const int CapabilityBitIndex = 8;
    public static byte ServiceId { get; } = 2;
    /// <summary>
    /// Command 26 is shared with the package-info and status commands. Subcommand 8 selects this
    /// query.
    /// </summary>
    public static byte CmdId { get; } = 26;
    public static byte SubcmdId { get; } = 8;

    #region Command Support
    public bool IsSupported { get; }

    private readonly bool _isProgrammingLockRequired;
    #endregion Command Support

    #region Command Setup
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    //Constructor
    public DfuGetScriptCapabilitiesV1Command(
      IPiccoloCommandProcessor commandProcessor,
      ISet<int> capabilities,
      ICategorizedLogger logger)
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      // Support is fixed at construction and checked each time CreateCommand runs.
      IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task<ISet<int>> GetScriptCapabilitiesAsync()
    {
      IPiccoloCommand<ISet<int>> command = CreateCommand();
      _logger?.Debug($"Executing DfuGetScriptCapabilitiesV1()");
      // No cancellation token is passed, unlike the package-info commands.
      return _commandProcessor.ExecuteCommandAsync(command);
    }

    public IPiccoloCommand<ISet<int>> CreateCommand()
    {
      if (!IsSupported)
      {
        // Thrown directly to the caller of GetScriptCapabilitiesAsync, since that method is not
        // async.
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      _logger?.Debug($"Creating DfuGetScriptCapabilitiesV1()");
      // No decoder is passed. The ISet<int> result type comes from
      // ExtendedPacketizationPiccoloCommandReturningSetOfInts.
      return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
    }

    #region Builder

    public static IReadOnlyList<byte> ToBytes()
    {
      // These literals must match CmdId and SubcmdId, or FromBytes rejects what ToBytes produces.
      return new List<byte>
     {
       26,   //Cmd
       8   //SubCmd
    };}

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes.Array[bytes.Offset] != DfuGetScriptCapabilitiesV1Command.CmdId)
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      if (bytes.Array[bytes.Offset + 1] != DfuGetScriptCapabilitiesV1Command.SubcmdId)
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      // For example, 26 8 followed by three bytes leaves those three as the remainder. Exactly two
      // bytes give the shared empty array.
      remainingBytes = bytes.Count > 2 ? bytes.Skip<byte>(2) : PiccoloProtocolExtensions.EmptyByteArray;
    }
    #endregion Builder
    #endregion Command Setup
  }

  #endregion CmdIds
}
