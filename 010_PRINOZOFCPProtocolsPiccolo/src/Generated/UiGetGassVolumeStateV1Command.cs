/*
 * Requests the Gass volume state and decodes the reply into mute flag, index, level and default
 * value. GetGassVolumeStateAsync builds a four-byte request via CreateCommand and ToBytes. The
 * command processor passes the reply to ResponseDecoder, which forwards it to the static
 * DecodeResponseFromAid and so to UiGetGassVolumeStateV1Response. FromBytes parses the request
 * layout back, checking the command, subcommand and object ids in order.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

/// <summary>
/// Handles the 18 9 UiGetGassVolumeState V1 command.
/// </summary>
internal class UiGetGassVolumeStateV1Command : IUiGetGassVolumeStateV1Command, IIsSupportedCommand
{
    public static byte ServiceId { get; } = 2;

    public static byte CmdId { get; } = 18;

    public static byte SubcmdId { get; } = 9;

    public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.GassVolume;

    private readonly bool _isProgrammingLockRequired;

    private readonly IPiccoloCommandProcessor _commandProcessor;

    private readonly ICategorizedLogger? _logger;


    /// <summary>
    /// Shares capability index 9 and the CmdId/SubcmdId pair 18/9 with the treble command; only
    /// ObjectId tells the two requests apart.
    /// </summary>
    public const int CapabilityBitIndex = 9;
    public bool IsSupported { get; }

    public UiGetGassVolumeStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task<IUiGetGassVolumeStateV1Response> GetGassVolumeStateAsync()
    {
        // Throws before logging when the capability is missing, since CreateCommand checks
        // IsSupported first.
        var command = this.CreateCommand();

        _logger?.Debug("Executing UiGetGassVolumeStateV1()");

        return this._commandProcessor.ExecuteCommandAsync(command);
    }

    private IUiGetGassVolumeStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
        // Passes this instance's logger so each decoded response is written to the debug log.
        return UiGetGassVolumeStateV1Command.DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }

    public static IUiGetGassVolumeStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
    {
       // The response reads a length byte, then mute bit 0, index, level and default value; bytes
       // past length plus one come back in remainingBytes, e.g. a length of 4 in a seven-byte
       // reply leaves two.
       var response = new UiGetGassVolumeStateV1Response(responseFromAid, out remainingBytes);

        logger?.Debug($"Decoded {response.ToString()}");

        return response;
    }

    public IPiccoloCommand<IUiGetGassVolumeStateV1Response> CreateCommand()
    {
        if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

        _logger?.Debug("Creating UiGetGassVolumeStateV1()");

        return new ExtendedPacketizationPiccoloCommand<IUiGetGassVolumeStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired, ResponseDecoder);
    }

    /// <summary>
    /// Provides a programming model view (as properties) consisting of the serialized data to be sent without any propietary encoding for the UiGetGassVolumeStateV1 command.
    /// </summary>
    /// <returns>An ordered list of bytes representing the data for UiGetGassVolumeStateV1.</returns>
    public static IReadOnlyList<byte> ToBytes()
    {
        // The request layout is 18, 9, then the Gass volume object id as two bytes.
        var bytes = new List<byte>() { UiGetGassVolumeStateV1Command.CmdId, UiGetGassVolumeStateV1Command.SubcmdId, };
        bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));
        return bytes;
    }

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Array[bytes.Offset] != CmdId)
            throw new PiccoloProtocolCommandException($"Unexpected cmdId value");

        if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");

        // Bytes 2 and 3 are read as one 16-bit value and must match the object id from ToBytes.
        if (bytes.GetUInt16(2) != (ushort)ObjectId)
            throw new PiccoloProtocolCommandException($"Unexpected objectId value");

        // Returns whatever follows the four request bytes, or the shared empty array when nothing
        // does.
        remainingBytes = bytes.Count <= 4 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(4);
    }
}
