/*
 * Builds, sends and parses a command in the audio service that has no caller arguments.
 * StartRealTimeDataAsync takes the command from CreateCommand and passes it to the command
 * processor. CreateCommand throws when the capability bit was absent at construction and otherwise
 * wraps a fixed payload in a command with no response body that needs the programming lock.
 * FromBytes checks the header of a received packet and only reports what follows it.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AudStartRealTimeDataV1Command : IAudStartRealTimeDataV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 14;
        public static byte ServiceId => 0x02;
        public static byte CmdId => 0x11;
        public static byte SubcmdId => 0x0E;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired = true;
        public AudStartRealTimeDataV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Read once in the constructor; CreateCommand depends on this value alone.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public System.Threading.Tasks.Task StartRealTimeDataAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing AudStartRealTimeDataV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating AudStartRealTimeDataV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType) ServiceId,
                ToBytes(),
                _isProgrammingLockRequired);
        }
        public static IReadOnlyList<byte> ToBytes()
        {
            var r = new List<byte> { 0x11, 0x0E };
            // The payload is declared as two bytes even though the method takes no input.
            byte packetLength = 2;
            r.Add(packetLength);
            // Two zero bytes fill the payload, so the full packet is always 0x11 0x0E 0x02 0x00
            // 0x00.
            r.AddRange(new byte[2]);
            return r;
        }
        public static void FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // No length check comes first, so the segment must hold at least three bytes.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes.Array[bytes.Offset + 2];
            // The declared length, not the fixed two, decides how much is skipped. A 7-byte
            // segment with length 2 leaves 2 bytes; a 5-byte one leaves the shared empty segment.
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
