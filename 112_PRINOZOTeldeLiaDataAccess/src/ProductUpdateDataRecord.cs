using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// One update path of the firmware update export, as its row reads: the target firmware
    /// release, firmware configuration and logical parameter interface version.
    /// </summary>
    public class ProductUpdateDataRecord
    {
        public string TargetFirmwareVersionString { get; set; }

        public string TargetFirmwareConfigurationVersionString { get; set; }

        public string TargetLogicalParameterInterfaceVersionString { get; set; }

        public int UpdateUrgency { get; set; }

        public string LabelStringKey { get; set; }

        /// <summary>
        /// The target's hearing-aid configuration and master marketing line, which the update path
        /// filter (086) logs; zero when the query selects no such column.
        /// </summary>
        public int TargetHearingAidConfigurationId { get; set; }

        public int TargetMasterMarketingLineId { get; set; }

        public FirmwareVersion TargetVersion => FirmwareVersion.Parse(TargetFirmwareVersionString);

        /// <summary>
        /// Null when the row names no firmware configuration.
        /// </summary>
        public FirmwareConfigurationVersion TargetFirmwareConfigurationVersion =>
            string.IsNullOrEmpty(TargetFirmwareConfigurationVersionString) ? null : FirmwareConfigurationVersion.Parse(TargetFirmwareConfigurationVersionString);

        /// <summary>
        /// Null when the row names no logical parameter interface version.
        /// </summary>
        public ILogicalParameterInterfaceVersion TargetLogicalParameterInterfaceVersion =>
            string.IsNullOrEmpty(TargetLogicalParameterInterfaceVersionString) ? null : new LogicalParameterInterfaceVersion(TargetLogicalParameterInterfaceVersionString);
    }
}
