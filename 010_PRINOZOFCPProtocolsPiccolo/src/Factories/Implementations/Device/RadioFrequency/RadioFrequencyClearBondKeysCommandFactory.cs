namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    using global::System;
    using Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.MemoryModel;

    /// <summary>
    /// Factory to create RF Clear Bond Keys command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ClearBondKeysV1 instead.")]
    public class RadioFrequencyClearBondKeysCommandFactory : DeviceSubCommandFactory, IRadioFrequencyClearBondKeysCommandFactory
    {
        /// <summary>
        /// The logger is required here, unlike the factories that pass null to the base. It is
        /// checked after the base constructor has already received it.
        /// </summary>
        public RadioFrequencyClearBondKeysCommandFactory(ICategorizedLogger categorizedLogger)
            : base(categorizedLogger)
        {
            categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode => 0x10;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex => AddressRange.GetBitCount(2, 0);

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;

        /// <summary>
        /// Create a command to clear all bond keys.
        /// </summary>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<INullResponse> CreateCommandToClearAllBondKeys()
        {
            // A fixed two-byte payload with no inputs, so this command is identical on every call.
            byte[] bytes = { 1, 0 };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(bytes));
        }
    }
}
