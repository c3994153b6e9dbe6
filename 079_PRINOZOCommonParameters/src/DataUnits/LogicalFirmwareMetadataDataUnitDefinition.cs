using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// The data unit of the logical firmware metadata (the logical parameter interface of a device, one file per interface version).
    /// </summary>
    public class LogicalFirmwareMetadataDataUnitDefinition : DataUnitDefinition
    {
        private static LogicalFirmwareMetadataDataUnitDefinition _common;

        public LogicalFirmwareMetadataDataUnitDefinition()
            : base("LogicalFirmwareMetadata", 3, 1)
        {
        }

        public static LogicalFirmwareMetadataDataUnitDefinition Common => ThreadSafe.LazyInit(ref _common);
    }
}
