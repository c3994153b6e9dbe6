namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    using global::System;
    using Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

    /// <summary>
    /// Factory to create RF NoOperation command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.NoOpV1 instead.")]
    public class RadioFrequencyNoOperationCommandFactory : DeviceSubCommandFactory, IRadioFrequencyNoOperationCommandFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadioFrequencyNoOperationCommandFactory"/> class.
        /// </summary>
        public RadioFrequencyNoOperationCommandFactory()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode { get; }

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex { get; }

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.RadioFrequency;

        /// <summary>
        /// Create a command to do nothing
        /// </summary>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // No payload is sent. CommandCode and CapabilityBitIndex are never assigned, so both
            // stay 0.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes());
        }
    }
}
