using System;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// What an update path changes: the firmware, the product family, or the tier.
    /// </summary>
    [Flags]
    public enum UpdateTypes : byte
    {
        None = 0,
        Tier = 0b00000001,
        Product = 0b00000010,
        Firmware = 0b00000100,

        // 054 (product update) names FirmwareUpdate, which is Firmware, and PlatformUpdate.
        FirmwareUpdate = Firmware,
        PlatformUpdate = 0b00001000
    }
}
