/*
 * Builds, sends and parses the ScriptRestoreGroups v1 request, which carries several groups in one
 * payload. The payload is the command id, a context id and a count byte, followed by one 5-byte
 * frame (group id plus 24-bit offset) per entry. RestoreGroupsAsync goes through CreateCommand,
 * which validates the arguments, encodes them with ToBytes and wraps them for service ServiceId
 * before the command processor runs them. FromBytes reverses the layout and hands frame decoding
 * to ScriptRestoreGroupsV1ScriptCommandFrame.ArrayFromBytes.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation for the ScriptRestoreGroups(v1) command.
    /// </summary>
    internal class InternalScriptRestoreGroupsV1Command : IInternalScriptRestoreGroupsV1Command
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public InternalScriptRestoreGroupsV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <inheritdoc />
        public Task RestoreGroupsAsync(ushort contextId, byte count, IReadOnlyList<IScriptRestoreGroupsV1ScriptCommandFrame> scriptCommandFrame)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(contextId, count, scriptCommandFrame);

            _logger?.Debug($"Executing ScriptRestoreGroupsV1(contextId: {contextId}, count: {count}, scriptCommandFrame: {scriptCommandFrame})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, byte count, IReadOnlyList<IScriptRestoreGroupsV1ScriptCommandFrame> scriptCommandFrame)
        {
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0, (ushort)65535);
            // count must be 1 to 255 and scriptCommandFrame must be non-null. Nothing here
            // compares count with scriptCommandFrame.Count, so the caller has to keep them
            // consistent.
            count.ThrowIfOutOfBounds(nameof(count), (byte)1, (byte)255);
            scriptCommandFrame.ThrowIfNull(nameof(scriptCommandFrame));

            _logger?.Debug($"Creating ScriptRestoreGroupsV1(contextId: {contextId}, count: {count}, scriptCommandFrame: {scriptCommandFrame})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextId, count, scriptCommandFrame), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Conversion from command fields to raw bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, byte count, IReadOnlyList<IScriptRestoreGroupsV1ScriptCommandFrame> scriptCommandFrame)
        {
            var bytes = new List<byte>();
            bytes.Add(CmdId);
            bytes.AddRange(contextId.ToBigEndianBytes(2));
            bytes.AddRange(count.ToBigEndianBytes(1));
            // Each frame is re-encoded from GroupId and GroupOffset rather than taken from
            // GetBytes, so any implementation of the frame interface works. Example: two frames
            // give 4 + 2 * 5 = 14 bytes.
            foreach (var item in scriptCommandFrame)
            {
                bytes.AddRange(ScriptRestoreGroupsV1ScriptCommandFrame.ToBytes(item.GroupId, item.GroupOffset));
            }

            return bytes;
        }

        /// <summary>
        /// Conversion from raw bytes to command fields.
        /// </summary>
        public static (ushort contextId, byte count, IReadOnlyList<IScriptRestoreGroupsV1ScriptCommandFrame> scriptCommandFrame) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            ushort contextId = bytes.GetUInt16(1, true);
            byte count = bytes.Array[bytes.Offset + 3];
            // Frames come from every whole 5-byte block after the 4-byte header, and the count
            // byte does not limit them. Example: a 17-byte segment leaves 13 bytes after the
            // header; 13 % 5 = 3, so 10 bytes become 2 frames.
            var countRemainder = (bytes.Count - 4) % 5;
            var scriptCommandFrame = ScriptRestoreGroupsV1ScriptCommandFrame.ArrayFromBytes(new ArraySegment<byte>(bytes.Array, bytes.Offset + 4, bytes.Count - 4 - countRemainder));
            // In the 17-byte example, 17 > 14, so the last 3 bytes are returned as the remainder.
            // When the frames fill the segment exactly, the remainder is 0 and skipping Count
            // bytes leaves an empty tail.
            remainingBytes = bytes.Count > 4 + (scriptCommandFrame.Length * 5)
                    ? bytes.Skip(4 + (scriptCommandFrame.Length * 5))
                    : bytes.Skip(bytes.Count - countRemainder);

            return (contextId, count, scriptCommandFrame);
        }

        /// <summary>
        /// CreateCommand casts ServiceId to PiccoloServiceType, while CmdId is the first payload
        /// byte and the value FromBytes checks.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        public static byte CmdId { get; } = 0xE5;

    }
}
