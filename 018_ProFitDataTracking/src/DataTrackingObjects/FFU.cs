/*
 * Plain field holder for one firmware update event: device identity, the version, profile and tier
 * before and after, the programmer used and the battery level. The strings in the list start
 * empty, while Type and Side start null.
 */
using System;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// class holds information to log Field Firmware Update events
    /// </summary>
    public class FFU
    {
        public string Type;
        public string Side;
        public int StyleID;
        public bool IsDemoUnit;
        public string SerialNumber = string.Empty;
        public string FromCatalogId = string.Empty;
        public string FromVersion = string.Empty;
        public string FromProductProfile = string.Empty;
        public string FromTier = string.Empty;
        public string ToVersion = string.Empty;
        public string ToProductProfile = string.Empty;
        public string ToTier = string.Empty;
        public string ProgrammerUsed = string.Empty;
        public int BatteryLevel;
    }
}
