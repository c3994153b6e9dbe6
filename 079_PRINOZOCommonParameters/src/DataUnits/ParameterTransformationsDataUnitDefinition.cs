using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// The data unit of the rules that carry parameters from one logical interface version to another.
    /// </summary>
    public class ParameterTransformationsDataUnitDefinition : DataUnitDefinition
    {
        private static ParameterTransformationsDataUnitDefinition _common;

        public ParameterTransformationsDataUnitDefinition()
            : base("ParameterTransformations", 1, 0)
        {
        }

        public static ParameterTransformationsDataUnitDefinition Common => ThreadSafe.LazyInit(ref _common);
    }
}
