/*
 * Settable current and post-upgrade System.Version values, an upgrade-available flag, and a getter
 * for the version after any available upgrade.
 */
using System;
namespace ProFit.Framework.Communications
{
    public interface IFirmwareCompatibilityInfo
    {
        Version CurrentFirmwareVersion { get; set; }

        bool IsUpgradeAvailable { get; set; }

        Version PostUpgradeFirmwareVersion { get; set; }

        Version GetFirmwareVersionAfterUpgradeIfAvailable();
    }
}
