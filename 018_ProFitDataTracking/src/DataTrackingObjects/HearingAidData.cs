using System.Xml.Serialization;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// a class to hold information about the state of a heairng aid for logging
    /// </summary>

    public class HearingAidData
    {
        /// <summary>
        /// constructor
        /// </summary>
        public HearingAidData()
        {
            HearingAidSerialization = string.Empty;
            DataLog = string.Empty;
            SerialNumber = string.Empty;
            ProductProfile = string.Empty;
            Tier = string.Empty;
            PairedAccessories = string.Empty;
            FirmwareVersion = string.Empty;
        }

        /// <summary>
        /// serialization of HA
        /// </summary>
        public string? HearingAidSerialization { get; set; }

        /// <summary>
        /// data log of HA
        /// </summary>
        public string? DataLog { get; set; }

        /// <summary>
        /// serial number of HA
        /// </summary>
        public string? SerialNumber { get; set; }

        /// <summary>
        /// product profile of HA
        /// </summary>
        public string? ProductProfile { get; set; }

        /// <summary>
        /// Tier of HA
        /// </summary>
        public string? Tier { get; set; }

        /// <summary>
        /// the accessory the HA was paired to at the end of the session
        /// </summary>
        public string? PairedAccessories { get; set; }

        /// <summary>
        /// The HA's firmware version 
        /// </summary>
        public string? FirmwareVersion { get; set; }

        /// <summary>
        /// Compares with string.Empty, so a null field counts as not empty. Product profile, tier,
        /// accessories and firmware are ignored.
        /// </summary>
        internal bool IsEmpty()
        {
            return HearingAidSerialization == string.Empty &&
                   DataLog == string.Empty &&
                   SerialNumber == string.Empty;
        }
    }
}
