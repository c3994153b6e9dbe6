using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// The data unit of the names of the parameters whose values are quantized.
    /// </summary>
    public class QuantizableParametersDataUnitDefinition : DataUnitDefinition
    {
        private static QuantizableParametersDataUnitDefinition _common;

        public QuantizableParametersDataUnitDefinition()
            : base("QuantizableParameters", 1, 0)
        {
        }

        public static QuantizableParametersDataUnitDefinition Common => ThreadSafe.LazyInit(ref _common);
    }
}
