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
    /// Factory to create necessary RF Delete Accessory Association command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.DeleteAccessoryV1 instead.")]
    public class RadioFrequencyDeleteAccessoryAssociationCommandFactory : DeviceSubCommandFactory, IRadioFrequencyDeleteAccessoryAssociationCommandFactory
    {
        /// <summary>
        /// The slot count used when the caller does not give one. It sets the highest valid context
        /// index to 4.
        /// </summary>
        private const int DefaultNumberOfAccessoryAssociationDatabaseSlots = 5;
        /// <summary>
        /// Index 0xFF is kept for the remote control and is sent only by the dedicated method. The
        /// by-index method cannot reach it unless 256 slots are configured.
        /// </summary>
        private const int RemoteControlAccessoryAssociationIndex = 0xFF;
        private readonly int _numberOfAccessoryAssociationDatabaseSlots;

        /// <summary>
        /// The slot count is bounded from 1 to 256, so the highest valid index, one less than the
        /// count, still fits in one byte.
        /// </summary>
        public RadioFrequencyDeleteAccessoryAssociationCommandFactory(
            ICategorizedLogger categorizedLogger,
            bool supportDeletingBleRemote,
            int numberOfAccessoryAssociationDatabaseSlots = DefaultNumberOfAccessoryAssociationDatabaseSlots)
            : base(categorizedLogger)
        {
            categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
            this.SupportsDeletingBleRemoteControlAccessoryAssociation = supportDeletingBleRemote;
            this._numberOfAccessoryAssociationDatabaseSlots =
                numberOfAccessoryAssociationDatabaseSlots.ThrowIfOutOfBounds(
                    nameof(numberOfAccessoryAssociationDatabaseSlots),
                    1,
                    byte.MaxValue + 1);
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode => 0x0B;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex => 11;

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;

        /// <summary>
        /// Gets a value indicating whether the system configuration allows for the BLE Remote Control Accessory Association to be removed.
        /// </summary>
        public bool SupportsDeletingBleRemoteControlAccessoryAssociation { get; }

        /// <summary>
        /// Create a command to remove an accessory from the accessory association database.
        /// </summary>
        /// <param name="accessoryAssociationContextIndex">The index for the accessory association database to remove.</param>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<INullResponse> CreateCommandToDeleteAccessoryAssociationByContextIndex(
            int accessoryAssociationContextIndex)
        {
            // The valid index range is 0 to the slot count minus 1. This makes the byte cast below
            // lossless.
            accessoryAssociationContextIndex.ThrowIfOutOfBounds(
                nameof(accessoryAssociationContextIndex),
                0,
                this._numberOfAccessoryAssociationDatabaseSlots - 1);

            var bytes = new[] { (byte)1, (byte)accessoryAssociationContextIndex };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(bytes),
                true);
        }

        /// <summary>
        /// Create a command to remove the BLE Remote Control magic number, and the BLE Remote Control Accessory Association.
        /// </summary>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<INullResponse> CreateCommandToDeleteBleRemoteControlAccessoryAssociation()
        {
            // This method does not read SupportsDeletingBleRemoteControlAccessoryAssociation.
            // Callers have to check that flag themselves.
            var bytes = new[] { (byte)1, (byte)RemoteControlAccessoryAssociationIndex };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(bytes),
                true);
        }
    }
}
