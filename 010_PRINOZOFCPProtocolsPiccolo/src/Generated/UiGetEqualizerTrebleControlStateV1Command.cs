/*
 * Builds and sends the request that reads the equalizer treble control state, and decodes the
 * reply. GetEqualizerTrebleControlStateAsync gets a command from CreateCommand, which holds the
 * four request bytes from ToBytes and the instance ResponseDecoder. The command processor runs
 * that command and hands the reply bytes to the decoder, which wraps them in a
 * UiGetEqualizerTrebleControlStateV1Response of length, flags and level. FromBytes reads the same
 * request layout back and checks each id in turn.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

internal class UiGetEqualizerTrebleControlStateV1Command : IUiGetEqualizerTrebleControlStateV1Command, IIsSupportedCommand
{
    public static byte ServiceId { get; } = 2;

    public static byte CmdId { get; } = 18;

    public static byte SubcmdId { get; } = 9;

    public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.EqualizerTrebleControl;

    private readonly bool _isProgrammingLockRequired;

    private readonly IPiccoloCommandProcessor _commandProcessor;

    private readonly ICategorizedLogger? _logger;


    /// <summary>
    /// Support is fixed at construction by looking this index up in the capability set passed in,
    /// so later changes to that set are not seen.
    /// </summary>
    public const int CapabilityBitIndex = 9;
    public bool IsSupported { get; }

    public UiGetEqualizerTrebleControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    /// <summary>
    /// Gets the equalizer treble control state.
    /// </summary>
    public Task<IUiGetEqualizerTrebleControlStateV1Response> GetEqualizerTrebleControlStateAsync()
    {
        // CreateCommand throws PiccoloProtocolCommandException when IsSupported is false, so an
        // unsupported device fails here before anything is logged or sent.
        var command = this.CreateCommand();

        _logger?.Debug("Executing UiGetEqualizerTrebleControlStateV1()");

        return this._commandProcessor.ExecuteCommandAsync(command);
    }



    /// <summary>
    /// Instance wrapper, so the decoder handed to the command carries this object's logger into the
    /// static decode.
    /// </summary>
    private IUiGetEqualizerTrebleControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
        return UiGetEqualizerTrebleControlStateV1Command.DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }

    public static IUiGetEqualizerTrebleControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
    {
       // The response reads a length byte, then flags and level; bytes past length plus one come
       // back in remainingBytes, e.g. a length of 2 in a five-byte reply leaves two.
       var response = new UiGetEqualizerTrebleControlStateV1Response(responseFromAid, out remainingBytes);

        logger?.Debug($"Decoded {response.ToString()}");

        return response;
    }



    public IPiccoloCommand<IUiGetEqualizerTrebleControlStateV1Response> CreateCommand()
    {
        if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

        _logger?.Debug("Creating UiGetEqualizerTrebleControlStateV1()");

        // ServiceId is cast to PiccoloServiceType, and ResponseDecoder is passed as the delegate
        // that turns the reply into a response object.
        return new ExtendedPacketizationPiccoloCommand<IUiGetEqualizerTrebleControlStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired, ResponseDecoder);
    }

    /// <summary>
    /// Provides a programming model view (as properties) consisting of the serialized data to be sent without any propietary encoding for the UiGetEqualizerTrebleControlStateV1 command.
    /// </summary>
    /// <returns>An ordered list of bytes representing the data for UiGetEqualizerTrebleControlStateV1.</returns>
    public static IReadOnlyList<byte> ToBytes()
    {
        // The request is four bytes: CmdId 18, SubcmdId 9, then the object id as two bytes.
        var bytes = new List<byte>() { UiGetEqualizerTrebleControlStateV1Command.CmdId, UiGetEqualizerTrebleControlStateV1Command.SubcmdId, };
        bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));
        return bytes;
    }

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Array[bytes.Offset] != CmdId)
            throw new PiccoloProtocolCommandException($"Unexpected cmdId value");

        if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");

        // Bytes 2 and 3 are read as one 16-bit value, which must equal the object id written by
        // ToBytes.
        if (bytes.GetUInt16(2) != (ushort)ObjectId)
            throw new PiccoloProtocolCommandException($"Unexpected objectId value");

        // Anything after the four request bytes is returned for further parsing: a six-byte
        // segment leaves two bytes, and exactly four leaves the shared empty array.
        remainingBytes = bytes.Count <= 4 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(4);
    }
}
