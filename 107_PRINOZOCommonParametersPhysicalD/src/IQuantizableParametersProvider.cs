using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public interface IQuantizableParametersProvider
    {
        /// <summary>The names of the parameters whose values are quantized to what the device stores.</summary>
        IReadOnlyList<string> GetQuantizableParameterNames();
    }
}
