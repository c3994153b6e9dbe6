namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug {
    using System;
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;
    using JetBrains.Annotations;

    /// <summary>
    /// Implementation of <see cref="IDebugNoOperationCommandFactory"/>.
    /// </summary>
    [Obsolete(message: "Use myPiccoloProtocol.Services.Programming.Device.Debug.NoOpV1 instead.")]
    public class DebugNoOperationCommandFactory : DeviceSubCommandFactory,
                                                  IDebugNoOperationCommandFactory {
        /// <inheritdoc />
        public override byte CommandCode { get; }

        /// <inheritdoc />
        [NotNull]
        public IPiccoloCommand<INullResponse> CreateCommand() =>
            new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(),
                isProgrammingLockRequired: false);

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; }

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Debug;
    }
}
