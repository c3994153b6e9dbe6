/*
 * Builds, sends and parses the ScriptRestoreGroup v1 request, a fixed 9-byte payload made of the
 * command id, flags, a context id, a group id and a 24-bit source offset. RestoreGroupAsync calls
 * CreateCommand, which checks the arguments, encodes them with ToBytes and wraps the payload for
 * service ServiceId. The injected command processor then executes the command. FromBytes reverses
 * ToBytes for received payloads and returns whatever follows the 9 bytes.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation for the ScriptRestoreGroup(v1) command.
    /// </summary>
    internal class InternalScriptRestoreGroupV1Command : IInternalScriptRestoreGroupV1Command
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Both dependencies are stored as given. The logger may be null because every log call
        /// uses ?., but a null processor only fails once RestoreGroupAsync runs.
        /// </summary>
        public InternalScriptRestoreGroupV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <inheritdoc />
        public Task RestoreGroupAsync(byte flags, ushort contextId, ushort groupId, uint sourceOffset)
        {
            // The command is built before logging, so invalid arguments throw from CreateCommand
            // and no "Executing" line is written for them.
            IPiccoloCommand<INullResponse> command = CreateCommand(flags, contextId, groupId, sourceOffset);

            _logger?.Debug($"Executing ScriptRestoreGroupV1(flags: {flags}, contextId: {contextId}, groupId: {groupId}, sourceOffset: {sourceOffset})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(byte flags, ushort contextId, ushort groupId, uint sourceOffset)
        {
            flags.ThrowIfOutOfBounds(nameof(flags), (byte)0, (byte)255);
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0, (ushort)65535);
            groupId.ThrowIfOutOfBounds(nameof(groupId), (ushort)0, (ushort)65535);
            // sourceOffset travels in 3 bytes, so values above 16777215 (0xFFFFFF) are rejected
            // here; the other checks span their types' full range.
            sourceOffset.ThrowIfOutOfBounds(nameof(sourceOffset), 0u, 16777215u);

            _logger?.Debug($"Creating ScriptRestoreGroupV1(flags: {flags}, contextId: {contextId}, groupId: {groupId}, sourceOffset: {sourceOffset})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(flags, contextId, groupId, sourceOffset), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Conversion from command fields to raw bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte flags, ushort contextId, ushort groupId, uint sourceOffset)
        {
            // The 9-byte layout is CmdId, flags, contextId high then low, groupId high then low,
            // and sourceOffset as 3 bytes, high first. Example: contextId 0x0102, groupId 3 and
            // sourceOffset 0x10 give CmdId, flags, 01 02, 00 03, 00 00 10.
            var bytes = new List<byte> { CmdId };
            bytes.AddRange(flags.ToBigEndianBytes(1));
            bytes.AddRange(contextId.ToBigEndianBytes(2));
            bytes.AddRange(groupId.ToBigEndianBytes(2));
            bytes.AddRange(sourceOffset.ToBigEndianBytes(3));

            return bytes;
        }

        /// <summary>
        /// Conversion from raw bytes to command fields.
        /// </summary>
        public static (byte flags, ushort contextId, ushort groupId, uint sourceOffset) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first byte must be this command's id. After that, the fields are read at the
            // positions ToBytes wrote them: flags at 1, contextId at 2, groupId at 4 and
            // sourceOffset at 6.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            byte flags = bytes.Array[bytes.Offset + 1];
            ushort contextId = bytes.GetUInt16(2, true);
            ushort groupId = bytes.GetUInt16(4, true);
            uint sourceOffset = bytes.GetUInt24(6, true);
            // Bytes past the 9-byte payload are handed back for the caller to parse. A segment of
            // exactly 9 bytes yields PiccoloProtocolExtensions.EmptyByteArray.
            remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;

            return (flags, contextId, groupId, sourceOffset);
        }

        /// <summary>
        /// CreateCommand casts this value to PiccoloServiceType, while CmdId is the first payload
        /// byte and the value FromBytes checks.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        public static byte CmdId { get; } = 0xE1;

    }
}
