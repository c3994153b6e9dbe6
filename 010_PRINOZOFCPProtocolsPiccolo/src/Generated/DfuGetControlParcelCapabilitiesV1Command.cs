/*
 * Sends a firmware-update query that asks for the set of supported control-parcel capabilities,
 * but only when capability bit 10 was in the capabilities set given at construction. The
 * constructor decides support once. GetControlParcelCapabilitiesAsync then calls CreateCommand,
 * which throws PiccoloProtocolCommandException if the command is unsupported, and hands the result
 * to the command processor, whose task yields an ISet<int>. ToBytes builds the three-byte request,
 * and FromBytes checks those same three bytes at the start of a received frame and strips them.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
#region CmdIds
  internal  class DfuGetControlParcelCapabilitiesV1Command : IDfuGetControlParcelCapabilitiesV1Command, IIsSupportedCommand
  {
    public const int CapabilityBitIndex = 10;
    public static byte ServiceId { get; } = 2;
    public static byte CmdId { get; } = 10;
    /// <summary>
    /// This enumeration id is the only setting that differs from the request-capabilities command,
    /// which uses the same capability bit, service id and command id.
    /// </summary>
    public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.DfuControlParcel;

    #region Command Support
    public bool IsSupported { get; }

    private readonly bool _isProgrammingLockRequired;
    #endregion Command Support

    #region Command Setup
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    public DfuGetControlParcelCapabilitiesV1Command(
      IPiccoloCommandProcessor commandProcessor,
      ISet<int> capabilities,
      ICategorizedLogger logger)
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      // Support is computed only here, so later changes to the caller's set do not affect this
      // instance.
      IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task<ISet<int>> GetControlParcelCapabilitiesAsync()
    {
      IPiccoloCommand<ISet<int>> cmd = CreateCommand();
      _logger?.Debug($"Executing DfuGetControlParcelCapabilitiesV1()");
      return _commandProcessor.ExecuteCommandAsync(cmd);
    }

    #region Builder

    public IPiccoloCommand<ISet<int>> CreateCommand()
    {
      if (!IsSupported)
      {
        // Thrown before anything is logged or allocated, so GetControlParcelCapabilitiesAsync
        // fails at the call itself rather than through the returned task.
        throw new PiccoloProtocolCommandException("Command not supported");
      }

      _logger?.Debug($"Creating DfuGetControlParcelCapabilitiesV1()");
      return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired);
    }

    public static IReadOnlyList<byte> ToBytes()
    {
      // The first byte is CapabilityBitIndex, whose value 10 equals CmdId, which is what FromBytes
      // compares it with. The enumeration id follows as two bytes, three bytes in all.
      List<byte> bytes = new List< byte> {CapabilityBitIndex};
      bytes.AddRange(((int) EnumItemId).ToBigEndianBytes(2));
      return bytes;
    }

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes.Array[bytes.Offset] != DfuGetControlParcelCapabilitiesV1Command.CmdId)
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      if (bytes.GetUInt16(1) != (ushort)DfuGetControlParcelCapabilitiesV1Command.EnumItemId)
        throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
      // With exactly three bytes the remainder is the shared empty array rather than an empty
      // slice of the input.
      remainingBytes = bytes.Count > 3 ? bytes.Skip<byte>(3) : PiccoloProtocolExtensions.EmptyByteArray;
    }
    #endregion Builder
    #endregion Command Setup


  }
  #endregion CmdIds

}
