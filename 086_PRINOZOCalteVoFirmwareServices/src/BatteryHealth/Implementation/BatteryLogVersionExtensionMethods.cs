using System;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FirmwareServices.BatteryHealth.Implementation
{
    public static class BatteryLogVersionExtensionMethods
    {
        private static readonly FirmwareVersion _firmwareVersion_G23 = new FirmwareVersion(8, 2, 2, 11, 0);
        private static readonly FirmwareVersion _firmwareVersion_Zurich = new FirmwareVersion(8, 4, 0, 0, 0);
        private static readonly FirmwareVersion _firmwareVersion_Ash = new FirmwareVersion(8, 5, 0, 0, 0);
        private static readonly FirmwareVersion _firmwareVersion_Afton = new FirmwareVersion(10, 0, 0, 0, 0);
        private static readonly FirmwareVersion _firmwareVersion_Blaine = new FirmwareVersion(10, 1, 0, 0, 0);

        public static Version GetBatteryLogVersion(this FirmwareVersion firmwareVersion)
        {
            if (firmwareVersion == null)
            {
                return null;
            }

            if (firmwareVersion.FirmwarePlatform == FirmwarePlatform.Lamarr)
            {
                if (firmwareVersion < _firmwareVersion_G23)
                {
                    // This should result in log indexes that are all zero.  General counters will work.
                    return new Version(1, 0);
                }

                if (firmwareVersion < _firmwareVersion_Zurich)
                {
                    return new Version(2, 0);
                }
                
                if (firmwareVersion < _firmwareVersion_Ash)
                {
                    return new Version(2, 1);
                }

                return new Version(3, 0);
            }

            // Compares by the enum's ordering, so platforms declared after Mozart follow the
            // Mozart rules too.
            if (firmwareVersion.FirmwarePlatform >= FirmwarePlatform.Mozart)
            {
                // Example: Mozart 10.0.5.0.0 passes both bounds and gets 3.0.
                if (firmwareVersion >= _firmwareVersion_Afton && firmwareVersion < _firmwareVersion_Blaine)
                {
                    return new Version(3, 0);
                }

                if (firmwareVersion >= _firmwareVersion_Blaine)
                {
                    return new Version(4, 1);
                }
            }

            // Should not ever get this far, but include a throw here to be safe.
            throw new ArgumentOutOfRangeException(nameof(firmwareVersion), "Unsupported firmware version.");
        }
    }
}
