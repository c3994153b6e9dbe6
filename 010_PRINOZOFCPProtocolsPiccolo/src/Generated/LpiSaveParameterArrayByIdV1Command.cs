/*
 * Builds and runs the request that saves a range of array elements of a parameter within a
 * context, on service 0x02 with command id 0x56, gated by capability bit 22.
 * SaveParameterArrayByIdAsync goes through CreateCommand. CreateCommand checks support and the
 * arguments, then wraps the encoded bytes together with ResponseDecoder, which the command is
 * given for decoding the reply. ResponseDecoder defers to the static DecodeResponseFromAid, which
 * constructs an LpiSaveParameterArrayByIdV1BaseResponse over the reply bytes and logs it. ToBytes
 * and FromBytes define the request's wire form: the command id, then four 16-bit fields, nine
 * bytes in all.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Programmers.Connection;
using Common.Logging;
using Common;
using Common.Extensions.System;

/// <summary>
/// Save an Array of results to local memory for further usage
/// </summary>
internal class LpiSaveParameterArrayByIdV1Command : ILpiSaveParameterArrayByIdV1Command, IIsSupportedCommand
{
    public const int CapabilityBitIndex = 22;

    public static byte ServiceId { get; } = 0x02;
    public static byte CmdId { get; } = 0x56;
    
    private readonly bool _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger? _logger;

    public bool IsSupported { get; }


    public LpiSaveParameterArrayByIdV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task<ILpiSaveParameterArrayByIdV1BaseResponse> SaveParameterArrayByIdAsync(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
    {
        var command = CreateCommand(contextId, parameterId, elementIndex, elementCount);
        _logger?.Debug($"Executing LpiSaveParameterArrayByIdV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount})");
        return _commandProcessor.ExecuteCommandAsync(command);
    }

    /// <summary>
    /// This instance wrapper binds this command's logger into the decoder passed to the command
    /// object. The static form lets replies be decoded without a command instance.
    /// </summary>
    private ILpiSaveParameterArrayByIdV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
        return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }
    public static ILpiSaveParameterArrayByIdV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
    {
        remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
        // The response constructor assigns remainingBytes to whatever it does not consume, which
        // replaces the empty default set just above.
        var cmd = new LpiSaveParameterArrayByIdV1BaseResponse(responseFromAid, out remainingBytes);
        logger?.Debug($"Decoded {cmd}");
        return cmd;
    }

    public IPiccoloCommand<ILpiSaveParameterArrayByIdV1BaseResponse> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
    {
        // This check runs before the range checks, so an unsupported command fails first
        // regardless of the argument values.
        if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

        contextId.ThrowIfOutOfBounds(nameof(contextId), 0, ushort.MaxValue);
        parameterId.ThrowIfOutOfBounds(nameof(parameterId), 0, ushort.MaxValue);
        elementIndex.ThrowIfOutOfBounds(nameof(elementIndex), 0, ushort.MaxValue);
        elementCount.ThrowIfOutOfBounds(nameof(elementCount), 0, ushort.MaxValue);

        _logger?.Debug($"Creating LpiSaveParameterArrayByIdV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount})");
        return new ExtendedPacketizationPiccoloCommand<ILpiSaveParameterArrayByIdV1BaseResponse>((PiccoloServiceType)ServiceId, ToBytes(contextId, parameterId, elementIndex, elementCount), _isProgrammingLockRequired, ResponseDecoder);
    }

    /// <summary>
    /// The fields are written big-endian, two bytes each, in parameter order after the command id.
    /// </summary>
    public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount)
    {
        var data = new List<byte> { CmdId };
        // Example: contextId 0x0102, parameterId 5, elementIndex 0 and elementCount 16 encode as
        // 56 01 02 00 05 00 00 00 10.
        data.AddRange(contextId.ToBigEndianBytes(2));
        data.AddRange(parameterId.ToBigEndianBytes(2));
        data.AddRange(elementIndex.ToBigEndianBytes(2));
        data.AddRange(elementCount.ToBigEndianBytes(2));
        return data;
    }
    public static (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        // The offsets mirror ToBytes: byte 0 is the command id and the fields start at bytes 1, 3,
        // 5 and 7.
        var contextId = bytes.GetUInt16(1);
        var parameterId = bytes.GetUInt16(3);
        var elementIndex = bytes.GetUInt16(5);
        var elementCount = bytes.GetUInt16(7);
        // Anything past the ninth byte is returned as the remainder for the caller to parse.
        remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;
        return (contextId, parameterId, elementIndex, elementCount);
    }
}
