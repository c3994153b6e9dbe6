/*
 * Builds and sends a Piccolo command with command id 19, sub-command id 16 and a single zero
 * payload byte, which expects no response data. The constructor checks capability bit 16 once.
 * CreateCommand refuses to build the command when that bit is absent, and ClearBondKeysAsync
 * passes the built command to the command processor. FromBytes checks the same header and returns
 * whatever follows the frame.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.ComponentFramework.Utils;
using System.Buffers;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

internal class RfClearBondKeysV1Command 
    : IRfClearBondKeysV1Command
    , IIsSupportedCommand
{
    public const Int32 CapabilityBitIndex = 16;
    
    public Boolean IsSupported { get; }

    private readonly Boolean _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;
    
    public RfClearBondKeysV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        // This is computed once, so later changes to the capabilities set are not reflected.
        IsSupported = capabilities.Contains(RfClearBondKeysV1Command.CapabilityBitIndex);
    }

    public Task ClearBondKeysAsync()
    {
        var command = CreateCommand();
        _logger?.Debug($"Executing RfClearBondKeysV1()");
        // ClearBondKeysAsync is not async, so an exception from CreateCommand is thrown directly
        // to the caller rather than through the returned Task.
        return _commandProcessor.ExecuteCommandAsync(command);
    }

    public IPiccoloCommand<INullResponse> CreateCommand()
    {
        if (!IsSupported)
        {
            throw new PiccoloProtocolCommandException("Command not supported");
        }
        _logger?.Debug($"Creating RfClearBondKeysV1()");
        return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)RfClearBondKeysV1Command.ServiceId, RfClearBondKeysV1Command.ToBytes(), _isProgrammingLockRequired);
    }

    public static byte ServiceId { get; } = 2;

    public static byte CmdId { get; } = 19;

    public static byte SubcmdId { get; } = 16;
    
    public static IReadOnlyList<Byte> ToBytes()
    {
        // The frame is command id, sub-command id, a length of 1 and one zero payload byte, giving
        // 19, 16, 1, 0.
        var bytes = new List<Byte> { 19, 16 };
        const Byte length = 1;
        bytes.Add(length);
        bytes.Add(0);
        return bytes;
    }

    public static void FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
    {
        // CmdId
        if ((bytes.Array[bytes.Offset] != RfClearBondKeysV1Command.CmdId))
        {
            throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        }
        // SubcmdId
        if ((bytes.Array[bytes.Offset + 1] != RfClearBondKeysV1Command.SubcmdId))
        {
            throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
        }
        // Only the low four bits of the third byte count as the length, so 0x11 gives 1 and the
        // frame spans 4 bytes.
        var subcmdLength = (Byte)(bytes.Array[bytes.Offset + 2] & 15); 
        // Get the remaining bytes after processing the event
        remainingBytes = bytes.Count > (subcmdLength + 3)
            ? bytes.Skip((subcmdLength + 3)) 
            : PiccoloProtocolExtensions.EmptyByteArray;
    }
}
