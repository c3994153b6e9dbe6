using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// The data unit of the layout of the manufacturer data area memory block.
    /// </summary>
    public class ManufacturerDataAreaDataUnitDefinition : DataUnitDefinition
    {
        private static ManufacturerDataAreaDataUnitDefinition _common;

        public ManufacturerDataAreaDataUnitDefinition()
            : base("ManufacturerDataArea", 1, 0)
        {
        }

        public static ManufacturerDataAreaDataUnitDefinition Common => ThreadSafe.LazyInit(ref _common);
    }
}
