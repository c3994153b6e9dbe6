using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// The data unit of the map from acoustic parameter names to their definitions.
    /// </summary>
    public class AcousticParametersDataUnitDefinition : DataUnitDefinition
    {
        private static AcousticParametersDataUnitDefinition _common;

        public AcousticParametersDataUnitDefinition()
            : base("AcousticParameters", 1, 0)
        {
        }

        public static AcousticParametersDataUnitDefinition Common => ThreadSafe.LazyInit(ref _common);
    }
}
