/*
 * Builds the audio start-tone device subcommand from a frequency, a level and optional tone and
 * silence durations. It packs these after a length byte and passes them to the
 * DeviceSubCommandFactory base. The result is sent on the programming service under the
 * programming lock, with no response data.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    /// <summary>
    /// Factory class for audio start tone command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartToneV1A instead.")]
    public class AudioStartToneCommandFactory:
        DeviceSubCommandFactory,
        IAudioStartToneCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(
            int frequency,
            int level,
            int toneDurationInMilliseconds = 0,
            int silenceDureationInMilliseconds = 0)
        {
            // Each value is range-checked before its cast: level 1 to 95 fits one byte, while
            // frequency 0 to 9999 and both durations 0 to 65535 fit two bytes.
            var levelByte = (byte)level.ThrowIfOutOfBounds(nameof(level), 1, 95);
            var frequencyShort = (ushort)frequency.ThrowIfOutOfBounds(nameof(frequency), 0, 9999);
            var toneDurationShort = (ushort)toneDurationInMilliseconds.ThrowIfOutOfBounds(nameof(toneDurationInMilliseconds), 0, 65535);
            var silenceDurationShort = (ushort)silenceDureationInMilliseconds.ThrowIfOutOfBounds(nameof(silenceDureationInMilliseconds), 0, 65535);

            // The leading 0x07 counts the bytes after it: frequency 2, level 1, tone duration 2
            // and silence duration 2. Adding or removing a field means updating this byte.
            var command = new byte[]
            {
                0x07, // Cmd length 
                frequencyShort.HighByte(),
                frequencyShort.LowByte(),
                levelByte,
                toneDurationShort.HighByte(),
                toneDurationShort.LowByte(),
                silenceDurationShort.HighByte(),
                silenceDurationShort.LowByte()
            };

            // GetSubCommandBytes in the base class turns this payload into the bytes actually
            // sent.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(command),
                isProgrammingLockRequired: true);
        }

        /// <inheritdoc />
        public override byte CommandCode { get; } = 8;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 8;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;
    }
}
