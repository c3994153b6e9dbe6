using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    ///     Gets script capabilities.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetScriptCapabilitiesV1 instead.")]
    public class DeviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory : DeviceSubCommandFactory,
        IDeviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x08;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 0x08;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;

        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // Same construction as the package capabilities command; only the command code and
            // capability bit index differ.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(),
                true);
        }
    }
}
