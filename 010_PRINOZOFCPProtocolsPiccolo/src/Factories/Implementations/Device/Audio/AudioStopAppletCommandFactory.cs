/*
 * Builds the audio stop-applet device subcommand, which takes no parameters. Its bytes come only
 * from the DeviceSubCommandFactory base, using this class's overrides: the audio command type and
 * code 13.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    /// <summary>
    /// Factory class for audio stop applet command
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopAppletV1 instead.")]
    public class AudioStopAppletCommandFactory:
        DeviceSubCommandFactory,
        IAudioStopAppletCommandFactory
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
        public override byte CommandCode { get; } = 13;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 13;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;
    }
}
