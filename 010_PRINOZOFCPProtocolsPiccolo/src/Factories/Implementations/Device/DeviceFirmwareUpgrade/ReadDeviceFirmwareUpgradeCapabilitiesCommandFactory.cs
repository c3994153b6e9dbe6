/*
 * Creates the command that reads which device firmware upgrade capabilities the device reports,
 * returned as a set of integers. The command is sent on the programming service without a
 * programming lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade {
    using global::System.Collections.Generic;
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
    using JetBrains.Annotations;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.Common.Parameters.MemoryModel;
    using System;

    /// <summary>
    /// Implementation of <see cref="IReadDeviceFirmwareUpgradeCapabilitiesCommandFactory"/>.
    /// </summary>
    [Obsolete(message: "Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetCapabilitiesV1 instead.")]
    public class ReadDeviceFirmwareUpgradeCapabilitiesCommandFactory
        : DeviceSubCommandFactory,
          IReadDeviceFirmwareUpgradeCapabilitiesCommandFactory {
        /// <summary>
        /// Identifies this factory's capability group. It is a plain public property, not an
        /// override of a base class member.
        /// </summary>
        public CapabilityType CapabilityType => CapabilityType.DeviceFirmwareUpgrade;

        /// <inheritdoc/>
        public override byte CommandCode => 1;

        /// <summary>
        /// Capability bit 1, the same number as the command code.
        /// </summary>
        public override int CapabilityBitIndex => 1;

        /// <inheritdoc/>
        [NotNull]
        public IPiccoloCommand<ISet<int>> CreateCommand() =>
            new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(),
                false);

        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;
    }
}
