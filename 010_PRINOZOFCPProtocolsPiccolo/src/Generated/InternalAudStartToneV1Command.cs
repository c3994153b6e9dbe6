/*
 * Builds, sends and parses a tone command in the audio service that carries a frequency and a
 * level. The constructor fixes support from capability bit 8. StartToneAsync gets the command from
 * CreateCommand, which checks support and both ranges before ToBytes packs the payload into a
 * command with no response body that needs the programming lock. FromBytes reads the same layout
 * back, defaulting any missing field to 0. The same cmdId and subcmdId are shared with the tone
 * V1a command, which differs only in its capability bit and longer payload.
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
    internal class InternalAudStartToneV1Command : IInternalAudStartToneV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit 8 distinguishes this variant from the V1a command, which uses bit 16 for the same
        /// command bytes.
        /// </summary>
        public const int CapabilityBitIndex = 8;
        public static byte ServiceId => 0x02;
        public static byte CmdId => 0x11;
        public static byte SubcmdId => 0x08;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired = true;
        public InternalAudStartToneV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task StartToneAsync(ushort frequency, byte level)
        {
            var command = CreateCommand(frequency, level);
            _logger?.Debug($"Executing AudStartToneV1(frequency: {frequency}, level: {level})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand(ushort frequency, byte level)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            // Checks happen before any bytes are built, so a frequency outside 0–9999 or a level
            // outside 0–95 never reaches the processor.
            frequency.ThrowIfOutOfBounds(nameof(frequency), 0, 9999);
			level.ThrowIfOutOfBounds(nameof(level), 0, 95);
            _logger?.Debug($"Creating AudStartToneV1(frequency: {frequency}, level: {level})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType) ServiceId,
                ToBytes(frequency, level),
                _isProgrammingLockRequired);
        }
        public static IReadOnlyList<byte> ToBytes(ushort frequency, byte level)
        {
            // Frequency goes as two big-endian bytes, then level as one. Frequency 1000 (0x03E8)
            // at level 40 (0x28) gives 0x11 0x08 0x03 0x03 0xE8 0x28.
            var r = new List<byte> { 0x11, 0x08 };
            byte packetLength = 3;
            r.Add(packetLength);
            r.AddRange(frequency.ToBigEndianBytes(2));
			r.AddRange(level.ToBigEndianBytes(1));
            return r;
        }
        public static (byte Length, ushort Frequency, byte Level) FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes.Array[bytes.Offset + 2];
            // Frequency takes payload positions 3–4 and level takes position 5. Each falls back to
            // 0 when the segment is too short to hold it; the declared length is not consulted.
            var frequency = (ushort) (bytes.Count < 5 ? 0 : bytes.GetUInt16(3, true));
			var level = (byte) (bytes.Count < 6 ? 0 : bytes.Array[bytes.Offset + 5]);
            // Skipping uses the declared length, so a packet declaring 7 payload bytes would also
            // consume the two duration fields of the V1a layout.
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, frequency, level);
        }
    }
}
