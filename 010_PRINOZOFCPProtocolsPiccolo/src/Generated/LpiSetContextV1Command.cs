/*
 * Builds and runs the command that loads a block of context data into a numbered slot, on service
 * 0x02 with command id 0x48. The command is gated by capability bit 8 and has no response payload.
 * SetContextAsync goes through CreateCommand, which checks support, rejects null data and requires
 * at least one data byte before encoding. ToBytes writes the command id, the one-byte index and
 * the data. FromBytes reverses this, taking every byte after the index as data.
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
using static System.FormattableString;

/// <summary>
/// Set LPI Context within Piccolo (v1)
/// </summary>
internal class LpiSetContextV1Command : ILpiSetContextV1Command, IIsSupportedCommand
{
    public const int CapabilityBitIndex = 8;

    public static byte ServiceId { get; } = 0x02;
    public static byte CmdId { get; } = 0x48;
    
    private readonly bool _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger? _logger;

    public bool IsSupported { get; }


    public LpiSetContextV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    public Task SetContextAsync(byte contextIndex, IReadOnlyList<byte> contextData)
    {
        // The command is built before the "Executing" log line, so a rejected command throws
        // without logging that line.
        var command = CreateCommand(contextIndex, contextData);
        _logger?.Debug($"Executing LpiSetContextV1(contextIndex: {contextIndex}, contextData: {contextData.ToHexString(" ")})");
        return _commandProcessor.ExecuteCommandAsync(command);
    }

    public IPiccoloCommand<INullResponse> CreateCommand(byte contextIndex, IReadOnlyList<byte> contextData)
    {
        // Support is checked before any argument, so an unsupported command is reported even when
        // the data is null or empty.
        if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

        contextIndex.ThrowIfOutOfBounds(nameof(contextIndex), 0, byte.MaxValue);
        contextData.ThrowIfNull(nameof(contextData));
        // An empty buffer is rejected; no upper limit on the length is checked here.
        if (contextData.Count < 1) throw new ArgumentOutOfRangeException(nameof(contextData), Invariant($"Invalid data length of '{contextData.Count}'. The buffer should have at least 1 byte(s) and at most -1 byte(s)."));
       
        _logger?.Debug($"Creating LpiSetContextV1(contextIndex: {contextIndex}, contextData: {contextData.ToHexString(" ")})");
        return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextIndex, contextData), _isProgrammingLockRequired);
    }

    public static IReadOnlyList<byte> ToBytes(byte contextIndex, IReadOnlyList<byte> contextData)
    {
        var data = new List<byte>();
        data.Add(CmdId);
        // Example: index 3 with data 0x10 0x20 encodes as 48 03 10 20.
        data.AddRange(contextIndex.ToBigEndianBytes(1));
        // ToBytes is public and static, so it applies the one-byte minimum itself for callers that
        // do not go through CreateCommand.
        if (contextData.Count < 1) throw new ArgumentOutOfRangeException(nameof(contextData), Invariant($"Invalid data length of '{contextData.Count}'. The buffer should have at least 1 byte(s) and at most -1 byte(s)."));
        data.AddRange(contextData);
        return data;
    }
    public static (byte contextIndex, IReadOnlyList<byte> contextData) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        var contextIndex = bytes.Array[bytes.Offset + 1];
        // The data runs to the end of the segment, so 2 + its length always equals the count and
        // the remainder is always the empty array.
        var contextData = bytes.Skip(2).ToArray();
        remainingBytes = bytes.Count > 2 + contextData.Length ? bytes.Skip(2 + contextData.Length) : PiccoloProtocolExtensions.EmptyByteArray;
        return (contextIndex, contextData);
    }
}
