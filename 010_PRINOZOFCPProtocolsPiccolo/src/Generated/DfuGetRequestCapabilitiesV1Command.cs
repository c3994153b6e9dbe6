/*
 * Sends a firmware-update query for the set of supported request capabilities, gated on capability
 * bit 10 of the capabilities set given at construction. GetRequestCapabilitiesAsync calls
 * CreateCommand, which throws when the bit is absent, and passes the command to the processor,
 * whose task yields an ISet<int>. ToBytes and FromBytes build and check the same three-byte
 * request. It differs from the control-parcel query only in its enumeration id.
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
  internal  class DfuGetRequestCapabilitiesV1Command : IDfuGetRequestCapabilitiesV1Command, IIsSupportedCommand
  {
    public const int CapabilityBitIndex = 10;
    public static byte ServiceId { get; } = 2;
    public static byte CmdId { get; } = 10;
    /// <summary>
    /// This id is carried in the request's second and third bytes and tells this query apart from
    /// the control-parcel one.
    /// </summary>
    public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.DfuRequest;

    #region Command Support
    public bool IsSupported { get; }

    private readonly bool _isProgrammingLockRequired;
    #endregion Command Support

    #region Command Setup
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    public DfuGetRequestCapabilitiesV1Command(
      IPiccoloCommandProcessor commandProcessor,
      ISet<int> capabilities,
      ICategorizedLogger logger)
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      // Computed once from the caller's set. Later changes to that set are not seen.
      IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task<ISet<int>> GetRequestCapabilitiesAsync()
    {
      IPiccoloCommand<ISet<int>> cmd = CreateCommand();
      _logger?.Debug($"Executing DfuGetRequestCapabilitiesV1()");
      return _commandProcessor.ExecuteCommandAsync(cmd);
    }

    #region Builder

    public IPiccoloCommand<ISet<int>> CreateCommand()
    {
      if (!IsSupported)
      {
        // Raised before the command object exists, so GetRequestCapabilitiesAsync throws at the
        // call rather than returning a faulted task.
        throw new PiccoloProtocolCommandException("Command not supported");
      }

      _logger?.Debug($"Creating DfuGetRequestCapabilitiesV1()");
      return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired);
    }

    public static IReadOnlyList<byte> ToBytes()
    {
      // The first byte is CapabilityBitIndex. Its value 10 matches CmdId, which FromBytes checks.
      // Two bytes of the enumeration id follow.
      List<byte> bytes = new List< byte> {CapabilityBitIndex};
      bytes.AddRange(((int) EnumItemId).ToBigEndianBytes(2));
      return bytes;
    }

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes.Array[bytes.Offset] != DfuGetRequestCapabilitiesV1Command.CmdId)
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      // Bytes 1 and 2 must decode to the DfuRequest id. A control-parcel request, which has the
      // same first byte, is rejected here.
      if (bytes.GetUInt16(1) != (ushort)DfuGetRequestCapabilitiesV1Command.EnumItemId)
        throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
      // The three checked bytes are dropped. With nothing after them the shared empty array is
      // returned.
      remainingBytes = bytes.Count > 3 ? bytes.Skip<byte>(3) : PiccoloProtocolExtensions.EmptyByteArray;
    }
    #endregion Builder
    #endregion Command Setup


  }
  #endregion CmdIds

}
