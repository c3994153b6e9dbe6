using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// The calculation steps behind a target, per input level category.
    /// </summary>
    public interface IDetailedTarget
    {
        IDictionary<InputLevelCategory, ISpectrumCalculation> TargetDetails { get; }

        FittingFormulaName FittingFormulaName { get; }
    }
}
