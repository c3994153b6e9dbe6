/*
 * Builds and runs the command that sends a raw compressed-parameter bitstream on service 0x02 with
 * command id 0x46. The command has no response payload. The constructor decides once whether the
 * command is supported, by checking for capability bit 24 in the capability set. CreateCommand
 * refuses to build when the command is unsupported. SetCompressedParametersAsync builds the
 * command through CreateCommand and passes it to the command processor. The static ToBytes and
 * FromBytes define the wire form: the command id byte followed by the bitstream, unchanged.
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
/// Set LPI Compressed Parameters (v1a)
/// </summary>
internal class InternalLpiSetCompressedParametersV1aCommand : IInternalLpiSetCompressedParametersV1aCommand, IIsSupportedCommand
{
    public const int CapabilityBitIndex = 24;

    public static byte ServiceId { get; } = 0x02;
    public static byte CmdId { get; } = 0x46;
    
    private readonly bool _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger? _logger;

    public bool IsSupported { get; }


    public InternalLpiSetCompressedParametersV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        // Support is evaluated only here, so later changes to the capability set do not affect
        // this instance.
        IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task SetCompressedParametersAsync(IReadOnlyList<byte> bitstream)
    {
        // The command is built before the "Executing" log line, so an unsupported command or a
        // null bitstream throws without logging that line.
        var command = CreateCommand(bitstream);
        _logger?.Debug($"Executing LpiSetCompressedParametersV1a(bitstream: {bitstream.ToHexString(" ")})");
        return _commandProcessor.ExecuteCommandAsync(command);
    }

    public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<byte> bitstream)
    {
        // Support is checked before the argument, so an unsupported command is reported even when
        // the bitstream is also null.
        if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

        bitstream.ThrowIfNull(nameof(bitstream));
       
        _logger?.Debug($"Creating LpiSetCompressedParametersV1a(bitstream: {bitstream.ToHexString(" ")})");
        return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(bitstream), _isProgrammingLockRequired);
    }

    public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> bitstream)
    {
        // Example: a bitstream of 0xAA 0xBB encodes as 0x46 0xAA 0xBB.
        var data = new List<byte> { CmdId };
        data.AddRange(bitstream);
        return data;
    }
    public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        // The bitstream takes every byte after the command id, so 1 + its length always equals the
        // segment count and the remainder is always the empty array.
        var bitstream = bytes.Skip(1).ToArray();
        remainingBytes = bytes.Count > 1 + bitstream.Length ? bytes.Skip(1 + bitstream.Length) : PiccoloProtocolExtensions.EmptyByteArray;
        return bitstream;
    }
}
