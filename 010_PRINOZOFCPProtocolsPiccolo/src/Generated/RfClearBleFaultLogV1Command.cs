/*
 * Builds and sends a Piccolo command with command id 19, sub-command id 17 and an empty payload,
 * which expects no response data. The constructor checks capability bit 33 once. CreateCommand
 * refuses to build the command when that bit is absent, and ClearBleFaultLogAsync passes the built
 * command to the command processor. FromBytes checks the same header and returns whatever follows
 * the frame.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.ComponentFramework.Utils;
using System.Buffers;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

internal class RfClearBleFaultLogV1Command 
    : IRfClearBleFaultLogV1Command
    , IIsSupportedCommand
{
    public const Int32 CapabilityBitIndex = 33;
    
    public Boolean IsSupported { get; }

    private readonly Boolean _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;
    
    public RfClearBleFaultLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        // This is computed once, so later changes to the capabilities set are not reflected.
        IsSupported = capabilities.Contains(RfClearBleFaultLogV1Command.CapabilityBitIndex);
    }

    public Task ClearBleFaultLogAsync()
    {
        var command = CreateCommand();
        _logger?.Debug($"Executing RfClearBleFaultLogV1()");
        // ClearBleFaultLogAsync is not async, so an exception from CreateCommand is thrown
        // directly to the caller rather than through the returned Task.
        return _commandProcessor.ExecuteCommandAsync(command);
    }

    public IPiccoloCommand<INullResponse> CreateCommand()
    {
        if (!IsSupported)
        {
            throw new PiccoloProtocolCommandException("Command not supported");
        }
        _logger?.Debug($"Creating RfClearBleFaultLogV1()");
        return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)RfClearBleFaultLogV1Command.ServiceId, RfClearBleFaultLogV1Command.ToBytes(), _isProgrammingLockRequired);
    }

    public static byte ServiceId { get; } = 2;

    public static byte CmdId { get; } = 19;

    public static byte SubcmdId { get; } = 17;
    
    public static IReadOnlyList<Byte> ToBytes()
    {
        // The frame is command id, sub-command id and then a zero length byte, so it is exactly
        // 19, 17, 0.
        var bytes = new List<Byte> { 19, 17 };
        const Byte length = 0;
        bytes.Add(length);
        return bytes;
    }

    public static void FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
    {
        // CmdId
        if ((bytes.Array[bytes.Offset] != RfClearBleFaultLogV1Command.CmdId))
        {
            throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        }
        // SubcmdId
        if ((bytes.Array[bytes.Offset + 1] != RfClearBleFaultLogV1Command.SubcmdId))
        {
            throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
        }
        // Only the low four bits of the third byte count as the length, so 0x13 gives 3 and the
        // frame then spans 6 bytes.
        var subcmdLength = (Byte)(bytes.Array[bytes.Offset + 2] & 15); 
        // Get the remaining bytes after processing the event
        remainingBytes = bytes.Count > (subcmdLength + 3)
            ? bytes.Skip((subcmdLength + 3)) 
            : PiccoloProtocolExtensions.EmptyByteArray;
    }
}
