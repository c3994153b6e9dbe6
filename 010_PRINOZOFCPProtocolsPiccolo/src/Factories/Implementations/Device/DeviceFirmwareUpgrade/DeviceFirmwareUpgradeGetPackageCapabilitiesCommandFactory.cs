using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    ///     Gets firmware upgrade package capabilities.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetPackageCapabilitiesV1 instead.")]
    public class DeviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory : DeviceSubCommandFactory,
        IDeviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x09;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 0x09;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;

        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // The extra true argument differs from the emergency capabilities command, which omits
            // it.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(),
                true);
        }
    }
}
