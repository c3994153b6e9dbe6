/*
 * Builds the Programming-service radio-frequency command that sets high-speed mode. It sends only
 * the base class's sub-command bytes and yields a null response. Like the no-operation and
 * capabilities factories, it passes false as the third constructor argument.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    /// <inheritdoc cref="IRadioFrequencySetHighSpeedModeCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.SetHighSpeedModeV1 instead.")]
    public class RadioFrequencySetHighSpeedModeCommandFactory : DeviceSubCommandFactory, IRadioFrequencySetHighSpeedModeCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x0C;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 12;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(), false);
        }

    }
}
