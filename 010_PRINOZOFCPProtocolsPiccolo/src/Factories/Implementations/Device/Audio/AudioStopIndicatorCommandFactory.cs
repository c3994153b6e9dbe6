/*
 * Builds the audio stop-indicator device subcommand, which takes no parameters. Its bytes come
 * only from the DeviceSubCommandFactory base, using this class's overrides: the audio command type
 * and code 11.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    /// <summary>
    /// Factory class for audio stop indicator command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopIndicatorV1 instead.")]
    public class AudioStopIndicatorCommandFactory:
        DeviceSubCommandFactory,
        IAudioStopIndicatorCommandFactory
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
        public override byte CommandCode { get; } = 11;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 11;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;
    }
}
