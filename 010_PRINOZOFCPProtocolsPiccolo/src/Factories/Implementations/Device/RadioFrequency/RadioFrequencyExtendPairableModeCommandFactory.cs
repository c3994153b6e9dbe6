namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    using global::System;
    using Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

    /// <summary>
    /// Factory to create RF Extend Pariable Mode command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ExtendPairableModeV1 instead.")]
    public class RadioFrequencyExtendPairableModeCommandFactory : DeviceSubCommandFactory, IRadioFrequencyExtendPariableModeCommandFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadioFrequencyExtendPairableModeCommandFactory"/> class.
        /// </summary>
        public RadioFrequencyExtendPairableModeCommandFactory()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode => 0x0F;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex => 15;

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;

        /// <summary>
        /// Create a command to extend the pairable mode.
        /// </summary>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // No payload is sent, only the sub-command header from the base class.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes());
        }
    }
}
