using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of the command LpiCopyGroupsByIdV1.
    /// </summary>
    internal class LpiCopyGroupsByIdV1Command : ILpiCopyGroupsByIdV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x4B;
        public bool IsSupported { get; }
        public const int CapabilityBitIndex = 25;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #region Constructor

        public LpiCopyGroupsByIdV1Command(IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is fixed at construction from the capability set. CreateCommand refuses to
            // build the command when the bit is absent.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion

        #region Methods

        /// <summary>
        /// LpiCopyGroupsById allows the Synth Desktop to copy multiple parameter groups from one context to another all at once. The specified groups are copied from the source context to the specified target context.
        /// </summary>
        /// <returns></returns>
        public Task<ILpiCopyGroupsByIdV1BaseResponse> CopyGroupsByIdAsync(ushort sourceContextId, ushort targetContextId, IReadOnlyList<ushort> groupIds = null)
        {
            var command = CreateCommand(sourceContextId, targetContextId, groupIds);
            // Interpolating groupIds logs the type name of the list, not its elements.
            _logger?.Debug($"Executing LpiCopyGroupsByIdV1(sourceContextId: {sourceContextId}, targetContextId: {targetContextId}, groupIds: {groupIds})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// LpiCopyGroupsById allows the Synth Desktop to copy multiple parameter groups from one context to another all at once. The specified groups are copied from the source context to the specified target context.
        /// </summary>
        private ILpiCopyGroupsByIdV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static ILpiCopyGroupsByIdV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes,
                    ICategorizedLogger logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            // The reply is parsed by LpiCopyGroupsByIdV1BaseResponse, which sets remainingBytes
            // past the consumed byte.
            ILpiCopyGroupsByIdV1BaseResponse response = new LpiCopyGroupsByIdV1BaseResponse(responseFromAid, out remainingBytes);

                logger?.Debug($"Decoded {response}");

            return response;
        }

        /// <summary>
        /// LpiCopyGroupsById allows the Synth Desktop to copy multiple parameter groups from one context to another all at once. The specified groups are copied from the source context to the specified target context.
        /// </summary>
        public IPiccoloCommand<ILpiCopyGroupsByIdV1BaseResponse> CreateCommand(ushort sourceContextId, ushort targetContextId, IReadOnlyList<ushort> groupIds = null)
        {
            // This check runs before argument validation, so an unsupported command fails first.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            sourceContextId.ThrowIfOutOfBounds(nameof(sourceContextId), 0, 0xFFFF);
            targetContextId.ThrowIfOutOfBounds(nameof(targetContextId), 0, 0xFFFF);

            _logger?.Debug($"Creating LpiCopyGroupsByIdV1(sourceContextId: {sourceContextId}, targetContextId: {targetContextId}, groupIds: {groupIds})");

            // The command is sent on service 0x02, and ResponseDecoder turns the reply bytes into
            // the response object.
            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand<ILpiCopyGroupsByIdV1BaseResponse>
                ((PiccoloServiceType)ServiceId, ToBytes(sourceContextId, targetContextId, groupIds), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Serialize from command members to bytes for a supported API.
        /// </summary>
        /// <param name="sourceContextId"></param>
        /// <param name="targetContextId"></param>
        /// <param name="groupIds"></param>
        /// <returns></returns>
        public static IReadOnlyList<byte> ToBytes(ushort sourceContextId, ushort targetContextId, IReadOnlyList<ushort> groupIds)
        {
            var retVal = new List<byte>();
            retVal.Add(0x4B);  // Cmd Id

            retVal.AddRange(sourceContextId.ToBigEndianBytes());
            retVal.AddRange(targetContextId.ToBigEndianBytes());

            // The count is one byte, so more than 255 ids are rejected. A null list sends a count
            // of 0 and no ids.
            if (groupIds != null && groupIds.Count > byte.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(groupIds), "More group ids than fit in the count byte for LpiCopyGroupsByIdV1");
            var numGroups = (byte)(groupIds != null ? groupIds.Count : 0);
            retVal.Add(numGroups);

            if (groupIds != null)
            {
                var groupSpec = new List<byte>();
                foreach (var g in groupIds)
                    groupSpec.AddRange(g.ToBigEndianBytes());

                retVal.AddRange(groupSpec);
            }

            return retVal;
        }

        /// <summary>
        /// Deserialize from bytes to command members for a supported API.
        /// </summary>
        public static (ushort sourceContextId, ushort targetContextId, byte numGroups, IReadOnlyList<ushort> groupIds)
                FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {

            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Offsets are relative to the start of the segment: source at 1, target at 3, count at
            // 5, and the groups start at 6.
            var sourceContextId = bytes.GetUInt16(1);

            var targetContextId = bytes.GetUInt16(3);

            var numGroups = bytes.Array[bytes.Offset + 5];

            var groupSpec = new List<ushort>();
            // Each iteration reads one big-endian ushort, so i steps by 2 over numGroups*2 bytes.
            for (var i = 0; i < numGroups * 2; i += 2)
            {
                groupSpec.Add(bytes.GetUInt16(i + 6));
            }
            var groupIds = groupSpec.ToArray();

            // Get the subcommand specific bytes in the response.
            remainingBytes = (bytes.Count > 6 + (groupIds.Length * 2)) ?
                bytes.Skip(6 + (groupIds.Length * 2)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (sourceContextId, targetContextId, numGroups, groupIds);

        }

        #endregion
    }
}
