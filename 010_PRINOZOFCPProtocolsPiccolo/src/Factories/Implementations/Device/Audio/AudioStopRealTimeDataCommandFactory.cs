/*
 * Builds the audio stop-real-time-data device subcommand, which takes no parameters. Its bytes
 * come only from the DeviceSubCommandFactory base, using this class's overrides: the audio command
 * type and code 15.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    /// <summary>
    /// Factory class for audio stop real time data command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopRealTimeDataV1 instead.")]
    public class AudioStopRealTimeDataCommandFactory:
        DeviceSubCommandFactory,
        IAudioStopRealTimeDataCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // The parameterless GetSubCommandBytes overload is used because there is no payload.
            // The command needs the programming lock and returns no data.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(),
                isProgrammingLockRequired: true);
        }

        /// <inheritdoc />
        public override byte CommandCode { get; } = 15;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 15;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;
    }
}
