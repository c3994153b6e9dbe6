/*
 * Wraps the Emergency Management post-event request. The constructor sets IsSupported from whether
 * capability index 5 is in the given set, and CreateCommand refuses to build the command when it
 * is not. PostEventAsync hands the built command to the shared command processor and expects a
 * null response. ToBytes lays out CmdId, SubcmdId, a length of 2, the event code and a flags byte,
 * and FromBytes reads the same layout back from an array segment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EmPostEventV1Command : IEmPostEventV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This command is used to post an event to Emergency Management service. 
        /// 
        /// </summary>
        public const int CapabilityBitIndex = 5;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 24;
        public static byte SubcmdId { get; } = 5;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public EmPostEventV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// CreateCommand runs before the task is returned, so an unsupported command throws
        /// synchronously rather than as a faulted task.
        /// </summary>
        public Task PostEventAsync(EmergencyManagementEvents code, bool playIndicator)
        {
            var command = CreateCommand(code, playIndicator);
            _logger?.Debug($"Executing EmPostEventV1(code: {nameof(EmergencyManagementEvents)}.{code}, playIndicator: {playIndicator})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(EmergencyManagementEvents code, bool playIndicator)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating EmPostEventV1(code: {nameof(EmergencyManagementEvents)}.{code}, playIndicator: {playIndicator})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType) ServiceId, ToBytes(code, playIndicator), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(EmergencyManagementEvents code, bool playIndicator)
        {
            // For an event whose numeric value is 3 with playIndicator true, the result is [24, 5,
            // 2, 3, 0x01]. FromBytes reads the code back as one byte, and bit 0 of the last byte
            // carries playIndicator.
            var bytes = new List<byte> { CmdId, SubcmdId};
            byte length = 2;
            bytes.Add(length);
            bytes.AddRange(((int)code).ToBigEndianBytes(1));
            byte arguments = 0;
            if (playIndicator) arguments |= 1 << 0;
            bytes.Add(arguments);
            return bytes;
        }

        public static ValueTuple<byte, EmergencyManagementEvents, bool> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Only the low four bits of the length byte count, so a length byte of 0x12 is taken
            // as 2.
            var length = (byte)(bytes.Array[bytes.Offset + 2] & 0x0F);
            // Code and playIndicator are read whenever the segment is long enough, whatever the
            // length byte says, and default to 0 and false when those bytes are absent.
            EmergencyManagementEvents code = (EmergencyManagementEvents)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0);
            var playIndicator = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x01) != 0x00;
            // For a seven-byte segment with length 2, the remainder is the last two bytes,
            // starting after 3 + 2.
            remainingBytes = bytes.Count > (length + 3)
                ? bytes.Skip(3 + length)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, code, playIndicator);
        }
    }
}
