using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// The data unit of the map of the parameters held in the manufacturer data area.
    /// </summary>
    public class MdaParameterMapDataUnitDefinition : DataUnitDefinition
    {
        private static MdaParameterMapDataUnitDefinition _common;

        public MdaParameterMapDataUnitDefinition()
            : base("MdaParameterMap", 1, 0)
        {
        }

        public static MdaParameterMapDataUnitDefinition Common => ThreadSafe.LazyInit(ref _common);
    }
}
