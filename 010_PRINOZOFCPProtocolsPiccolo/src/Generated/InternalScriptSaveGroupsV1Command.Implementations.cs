/*
 * Encodes, sends and decodes a request on service 0xF0 that names several group ids under one
 * context. The layout is command byte 0x65, a two-byte contextId, a count byte, then two bytes per
 * group id. SaveGroupsAsync obtains a checked command from CreateCommand and passes it to the
 * injected processor. The count follows the contextId, so the list starts at offset 4. FromBytes
 * relies on that count byte to know where the list ends and the remaining bytes begin.
 */
using PRINOZO.Common.Logging;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalScriptSaveGroupsV1Command :
        IInternalScriptSaveGroupsV1Command
    {
        public InternalScriptSaveGroupsV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        public Task SaveGroupsAsync(ushort contextId, byte count, IReadOnlyList<ushort> groupIds)
        {
            var command = CreateCommand(contextId, count, groupIds);
            _logger?.Debug($"Executing ScriptSaveGroupsV1(contextId: {contextId}, count: {count}, groupIds: {groupIds})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, byte count, IReadOnlyList<ushort> groupIds)
        {
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(contextId, nameof(contextId), min: 0, max: 65535);
            // count must be 1 to 255, and the list is null-checked before ToBytes enumerates it.
            // ToBytes writes count as given plus every list element, so the two agree only when
            // count equals groupIds.Count.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(count, nameof(count), min: 1, max: 255);
            groupIds.ThrowIfNull(nameof(groupIds));
            _logger?.Debug($"Creating ScriptSaveGroupsV1(contextId: {contextId}, count: {count}, groupIds: {groupIds})");
            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextId, count, groupIds), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(ushort contextId, byte count, IReadOnlyList<ushort> groupIds)
        {
            var bytes = new List<byte>();
            bytes.Add(0x65); // CmdId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(contextId, 2)); // contextId
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(count, 1)); // count
            List<byte> payloadGroupIds = new List<byte>();
            // Group ids are written two bytes each in list order, so two ids make the whole
            // payload 4 + 4 = 8 bytes.
            foreach (var groupId in groupIds)
            {
                payloadGroupIds.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(groupId, 2)); // groupIds
            }

            bytes.AddRange(payloadGroupIds);
            return bytes;
        }

        public static (ushort contextId, byte count, IReadOnlyList<ushort> groupIds) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // contextId sits right after the command byte here, at offsets 1 and 2, and the count
            // byte follows at offset 3.
            var contextId = bytes.GetUInt16(1);
            var count = (byte)bytes.Array[bytes.Offset + 3];
            List<ushort> groupIds = new List<ushort>();
            // For count 2 the ids are read from offsets 4 and 6, right after the count byte.
            for (int i = 0; i <  count * 2; i += 2)
            {
                groupIds.Add(bytes.GetUInt16(i + 4));
            }

            // The consumed length is 4 plus two bytes per id, so count 2 leaves the remainder from
            // offset 8. An exact fit returns the shared empty array.
            remainingBytes = bytes.Count > (4 + (groupIds.Count * 2)) ? bytes.Skip<byte>((4 + (groupIds.Count * 2))) : PiccoloProtocolExtensions.EmptyByteArray;
            return (contextId, count, groupIds: groupIds.ToArray());
        }

        public static byte ServiceId { get; } = 0xF0;
        public static byte CmdId { get; } = 0x65;

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
    }
}
