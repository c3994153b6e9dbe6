/*
 * Has the same shape as the firmware compatibility contract but uses FirmwareVersion instead of
 * System.Version for the current and post-upgrade versions.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace ProFit.Framework.Communications
{
    public interface NGIFirmwareCompatibilityInfo
    {
        bool IsUpgradeAvailable { get; set; }

        FirmwareVersion CurrentFirmwareVersion { get; set; }

        FirmwareVersion PostUpgradeFirmwareVersion { get; set; }

        FirmwareVersion GetFirmwareVersionAfterUpgradeIfAvailable();
    }
}
