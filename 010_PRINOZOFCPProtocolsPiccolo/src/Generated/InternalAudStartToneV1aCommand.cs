/*
 * Builds, sends and parses the extended tone command in the audio service, adding on and off
 * durations to frequency and level. It uses the same cmdId and subcmdId as the plain V1 tone
 * command but is enabled by capability bit 16 and writes a seven-byte payload. StartToneAsync
 * calls CreateCommand, which checks support and every range before ToBytes packs the fields. The
 * result is a command with no response body that needs the programming lock. FromBytes decodes
 * each field only when both the segment and the declared length cover it, so shorter packets
 * decode with trailing zeros.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalAudStartToneV1aCommand : IInternalAudStartToneV1aCommand, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 16;
        public static byte ServiceId => 0x02;
        public static byte CmdId => 0x11;
        public static byte SubcmdId => 0x08;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired = true;
        public InternalAudStartToneV1aCommand(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// Omitted durations default to 0.
        /// </summary>
        public System.Threading.Tasks.Task StartToneAsync(ushort frequency, byte level, ushort onDuration = 0, ushort offDuration = 0)
        {
            var command = CreateCommand(frequency, level, onDuration, offDuration);
            _logger?.Debug($"Executing AudStartToneV1a(frequency: {frequency}, level: {level}, onDuration: {onDuration}, offDuration: {offDuration})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand(ushort frequency, byte level, ushort onDuration = 0, ushort offDuration = 0)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            frequency.ThrowIfOutOfBounds(nameof(frequency), 0, 9999);
			level.ThrowIfOutOfBounds(nameof(level), 0, 95);
			// The duration bounds 0–65535 span the full ushort range.
			onDuration.ThrowIfOutOfBounds(nameof(onDuration), 0, 65535);
			offDuration.ThrowIfOutOfBounds(nameof(offDuration), 0, 65535);
            _logger?.Debug($"Creating AudStartToneV1a(frequency: {frequency}, level: {level}, onDuration: {onDuration}, offDuration: {offDuration})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType) ServiceId,
                ToBytes(frequency, level, onDuration, offDuration),
                _isProgrammingLockRequired);
        }
        public static IReadOnlyList<byte> ToBytes(ushort frequency, byte level, ushort onDuration, ushort offDuration)
        {
            // Frequency 1000, level 40, on 500 and off 250 give 0x11 0x08 0x07 0x03 0xE8 0x28 0x01
            // 0xF4 0x00 0xFA, each multi-byte field big-endian.
            var r = new List<byte> { 0x11, 0x08 };
            byte packetLength = 7;
            r.Add(packetLength);
            r.AddRange(frequency.ToBigEndianBytes(2));
			r.AddRange(level.ToBigEndianBytes(1));
			r.AddRange(onDuration.ToBigEndianBytes(2));
			r.AddRange(offDuration.ToBigEndianBytes(2));
            return r;
        }
        public static (byte Length, ushort Frequency, byte Level, ushort OnDuration, ushort OffDuration) FromBytes(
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
            // Each field also needs the declared length to reach it. A three-byte-length V1 packet
            // therefore yields frequency and level with both durations 0.
            var frequency = (ushort) (bytes.Count < 5 || length < 2 ? 0 : bytes.GetUInt16(3, true));
			var level = (byte) (bytes.Count < 6 || length < 3 ? 0 : bytes.Array[bytes.Offset + 5]);
			// onDuration needs a declared length of at least 5 and offDuration at least 7,
			// matching their end positions in the payload.
			var onDuration = (ushort) (bytes.Count < 8 || length < 5 ? 0 : bytes.GetUInt16(6, true));
			var offDuration = (ushort) (bytes.Count < 10 || length < 7 ? 0 : bytes.GetUInt16(8, true));
            // Skipping follows the declared length, so any extra bytes after a seven-byte payload
            // are returned as remaining.
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, frequency, level, onDuration, offDuration);
        }
    }
}
