/*
 * Requests firmware-update package information (command 26, subcommand 5, service 2) when
 * capability bit 5 is present, and decodes the reply into a DfuGetPackageInfoV1Response.
 * GetPackageInfoAsync builds the command through CreateCommand and passes it, with the
 * cancellation token, to the command processor. CreateCommand hands the private ResponseDecoder to
 * the command so the reply can be decoded, and ResponseDecoder forwards to the static
 * DecodeResponseFromAid, so decoding is also reachable without an instance. FromBytes reverses
 * ToBytes for the two-byte request.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
#region CmdIds
  internal  class DfuGetPackageInfoV1Command : IDfuGetPackageInfoV1Command, IIsSupportedCommand
  {
    public const int CapabilityBitIndex = 5;
    public static byte ServiceId { get; } = 2;
    public static byte CmdId { get; } = 26;
    public static byte SubcmdId { get; } = 5;

    #region Command Support
    public bool IsSupported { get; }

    private readonly bool _isProgrammingLockRequired;
    #endregion Command Support

    #region Command Setup
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;

    //Constructor
    public DfuGetPackageInfoV1Command(
      IPiccoloCommandProcessor commandProcessor,
      ISet<int> capabilities,
      ICategorizedLogger logger)
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      // Support is fixed here. CreateCommand checks it on every call, so an unsupported instance
      // fails only when a command is built.
      IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task<IDfuGetPackageInfoV1Response> GetPackageInfoAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
      IPiccoloCommand<IDfuGetPackageInfoV1Response> command = CreateCommand();
      _logger?.Debug($"Executing DfuGetPackageInfoV1()");
      return _commandProcessor.ExecuteCommandAsync(command, cancellationToken);
    }

    /// <summary>
    /// Passed to the command as a delegate in CreateCommand, this supplies the instance's logger to
    /// the static decoder.
    /// </summary>
    private IDfuGetPackageInfoV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }

    public static IDfuGetPackageInfoV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
    {
      // Parsing happens inside the response constructor, which sets remainingBytes to whatever
      // follows the record. Any too-short-input exception therefore comes from there.
      DfuGetPackageInfoV1Response response = new DfuGetPackageInfoV1Response(responseFromAid, out remainingBytes);
      logger?.Debug($"Decoded {response}");
      return response;
    }

    public IPiccoloCommand<IDfuGetPackageInfoV1Response> CreateCommand()
    {
      if (!IsSupported)
      {
        // Thrown before logging or allocation. Because GetPackageInfoAsync is not an async method,
        // the exception reaches its caller directly.
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      _logger?.Debug($"Creating DfuGetPackageInfoV1()");
      return new ExtendedPacketizationPiccoloCommand<IDfuGetPackageInfoV1Response>(
          (PiccoloServiceType)ServiceId,
          ToBytes(),
          _isProgrammingLockRequired,
          ResponseDecoder);
    }

    #region Builder

    public static IReadOnlyList<byte> ToBytes()
    {
      // These literals must stay equal to CmdId and SubcmdId, because FromBytes compares a
      // request's first two bytes with those properties.
      return new List<byte>
     {
       26,   //Cmd
       5   //SubCmd
    };}

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
      if (bytes.Array[bytes.Offset] != DfuGetPackageInfoV1Command.CmdId)
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      if (bytes.Array[bytes.Offset + 1] != DfuGetPackageInfoV1Command.SubcmdId)
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      // For example, the bytes 26 5 7 pass both checks and leave the one-byte slice holding 7.
      // Exactly two bytes leave the shared empty array.
      remainingBytes = bytes.Count > 2 ? bytes.Skip<byte>(2) : PiccoloProtocolExtensions.EmptyByteArray;
    }
    #endregion Builder
    #endregion Command Setup
  }

  #endregion CmdIds
}
