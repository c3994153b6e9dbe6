using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// The data unit of the firmware metadata (memory banks, blocks and parameters of a firmware configuration).
    /// </summary>
    public class FirmwareMetadataDataUnitDefinition : DataUnitDefinition
    {
        private static FirmwareMetadataDataUnitDefinition _common;

        public FirmwareMetadataDataUnitDefinition()
            : base("FirmwareMetadata", 1, 0)
        {
        }

        public static FirmwareMetadataDataUnitDefinition Common => ThreadSafe.LazyInit(ref _common);
    }
}
