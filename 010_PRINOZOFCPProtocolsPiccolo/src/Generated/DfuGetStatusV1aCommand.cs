/*
 * Requests firmware-update status with command 26, subcommand 2 on service 2, when capability bit
 * 14 is present, and decodes the reply into DfuGetStatusV1aResponse. GetStatusAsync builds the
 * command and passes it to the processor. CreateCommand hands the private ResponseDecoder to the
 * command for decoding the reply, and ResponseDecoder forwards to the static DecodeResponseFromAid
 * so decoding can also run without an instance. FromBytes checks and strips the two-byte request
 * produced by ToBytes.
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
  public  class DfuGetStatusV1aCommand : IDfuGetStatusV1aCommand, IIsSupportedCommand
  {
    public const int CapabilityBitIndex = 14;
    public static byte ServiceId { get; } = 2;
    public static byte CmdId { get; } = 26;
    /// <summary>
    /// Subcommand 2 separates this request from the package-info (5) and script-capabilities (8)
    /// requests under the same command 26.
    /// </summary>
    public static byte SubcmdId { get; } = 2;

    #region Command Support
    public bool IsSupported { get; }

    private readonly bool _isProgrammingLockRequired;
    #endregion Command Support

    #region Command Setup
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    //Constructor
    public DfuGetStatusV1aCommand(
      IPiccoloCommandProcessor commandProcessor,
      ISet<int> capabilities,
      ICategorizedLogger logger)
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      // Support is evaluated once here. An instance built without bit 14 throws on every
      // CreateCommand call.
      IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task<IDfuGetStatusV1aResponse> GetStatusAsync()
    {
      IPiccoloCommand<IDfuGetStatusV1aResponse> command = CreateCommand();
      _logger?.Debug($"Executing DfuGetStatusV1a()");
      // No cancellation token is given to the processor, unlike the package-info commands.
      return _commandProcessor.ExecuteCommandAsync(command);
    }

    private IDfuGetStatusV1aResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      // Binds this instance's logger to the static decoder. CreateCommand passes this method as
      // the command's decoder.
      return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }

    public static IDfuGetStatusV1aResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
    {
      // The response constructor performs the parsing and sets remainingBytes to what follows the
      // record.
      DfuGetStatusV1aResponse response = new DfuGetStatusV1aResponse(responseFromAid, out remainingBytes);
      logger?.Debug($"Decoded {response}");
      return response;
    }

    public IPiccoloCommand<IDfuGetStatusV1aResponse> CreateCommand()
    {
      if (!IsSupported)
      {
        // Because GetStatusAsync is not async, this exception reaches its caller directly instead
        // of through the task.
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      _logger?.Debug($"Creating DfuGetStatusV1a()");
      return new ExtendedPacketizationPiccoloCommand<IDfuGetStatusV1aResponse>(
          (PiccoloServiceType)ServiceId,
          ToBytes(),
          _isProgrammingLockRequired,
          ResponseDecoder);
    }

    #region Builder

    public static IReadOnlyList<byte> ToBytes()
    {
      // The literals must stay equal to CmdId and SubcmdId, since FromBytes compares against those
      // properties.
      return new List<byte>
     {
       26,   //Cmd
       2   //SubCmd
    };}

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes.Array[bytes.Offset] != DfuGetStatusV1aCommand.CmdId)
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      if (bytes.Array[bytes.Offset + 1] != DfuGetStatusV1aCommand.SubcmdId)
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      // The two identifier bytes are consumed. With none left, the shared empty array is returned
      // rather than an empty slice.
      remainingBytes = bytes.Count > 2 ? bytes.Skip<byte>(2) : PiccoloProtocolExtensions.EmptyByteArray;
    }
    #endregion Builder
    #endregion Command Setup
  }

  #endregion CmdIds
}
