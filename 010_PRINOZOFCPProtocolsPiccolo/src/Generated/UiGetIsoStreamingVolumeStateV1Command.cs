/*
 * Requests the Iso streaming volume state from the device and decodes the reply.
 * GetIsoStreamingVolumeStateAsync turns the four-byte request from ToBytes into a command with
 * CreateCommand and hands it to the command processor. The processor calls ResponseDecoder on the
 * reply, which forwards to the static DecodeResponseFromAid, so the same decoding can also be used
 * without an instance. FromBytes checks a request in the same layout and returns the bytes after
 * it.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

internal class UiGetIsoStreamingVolumeStateV1Command : IUiGetIsoStreamingVolumeStateV1Command, IIsSupportedCommand
{
    public static byte ServiceId { get; } = 2;

    public static byte CmdId { get; } = 18;

    public static byte SubcmdId { get; } = 9;

    public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.IsoStreamingVolume;

    private readonly bool _isProgrammingLockRequired;

    private readonly IPiccoloCommandProcessor _commandProcessor;

    private readonly ICategorizedLogger? _logger;


    /// <summary>
    /// Unlike the other control state reads with CmdId 18 and SubcmdId 9 here, support depends on
    /// capability index 18, checked once at construction.
    /// </summary>
    public const int CapabilityBitIndex = 18;
    public bool IsSupported { get; }

    public UiGetIsoStreamingVolumeStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    /// <summary>
    /// Gets the Iso Streaming volume state
    /// </summary>
    public Task<IUiGetIsoStreamingVolumeStateV1Response> GetIsoStreamingVolumeStateAsync()
    {
        // Throws PiccoloProtocolCommandException when unsupported, before the request is logged or
        // sent.
        var command = this.CreateCommand();

        _logger?.Debug("Executing UiGetIsoStreamingVolumeStateV1()");

        return this._commandProcessor.ExecuteCommandAsync(command);
    }

    private IUiGetIsoStreamingVolumeStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
        // Passes this instance's logger so each decoded response is written to the debug log.
        return UiGetIsoStreamingVolumeStateV1Command.DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }

    public static IUiGetIsoStreamingVolumeStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
    {
       // The response constructor decodes the reply and sets remainingBytes through its out
       // parameter; the decoded object is then logged via its ToString.
       var response = new UiGetIsoStreamingVolumeStateV1Response(responseFromAid, out remainingBytes);

        logger?.Debug($"Decoded {response.ToString()}");

        return response;
    }

    public IPiccoloCommand<IUiGetIsoStreamingVolumeStateV1Response> CreateCommand()
    {
        if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

        _logger?.Debug("Creating UiGetIsoStreamingVolumeStateV1()");

        // The request bytes are rebuilt on each call, and ResponseDecoder goes with them as the
        // delegate that turns the reply into a response object.
        return new ExtendedPacketizationPiccoloCommand<IUiGetIsoStreamingVolumeStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired, ResponseDecoder);
    }

    /// <summary>
    /// Provides a programming model view (as properties) consisting of the serialized data to be sent without any propietary encoding for the UiGetIsoStreamingVolumeStateV1 command.
    /// </summary>
    /// <returns>An ordered list of bytes representing the data for UiGetIsoStreamingVolumeStateV1.</returns>
    public static IReadOnlyList<byte> ToBytes()
    {
        // Same 18, 9 header as the other control state reads; the object id in the last two bytes
        // selects the Iso streaming volume.
        var bytes = new List<byte>() { UiGetIsoStreamingVolumeStateV1Command.CmdId, UiGetIsoStreamingVolumeStateV1Command.SubcmdId, };
        bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));
        return bytes;
    }

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Array[bytes.Offset] != CmdId)
            throw new PiccoloProtocolCommandException($"Unexpected cmdId value");

        if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");

        // Reads bytes 2 and 3 as one 16-bit value and compares it with the object id that ToBytes
        // writes.
        if (bytes.GetUInt16(2) != (ushort)ObjectId)
            throw new PiccoloProtocolCommandException($"Unexpected objectId value");

        // Bytes after the fourth are passed on, so a six-byte segment leaves two; four or fewer
        // yield the shared empty array.
        remainingBytes = bytes.Count <= 4 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(4);
    }
}
