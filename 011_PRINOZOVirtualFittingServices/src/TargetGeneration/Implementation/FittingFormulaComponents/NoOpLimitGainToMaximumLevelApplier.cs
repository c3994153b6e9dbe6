using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// The view converter's limit step for views that are not capped at the maximum output level:
    /// the targets are handed back unchanged.
    /// </summary>
    public class NoOpLimitGainToMaximumLevelApplier : ILimitGainToMaximumLevelApplier
    {
        public IReadOnlyDictionary<int, FittingSpectrum> ApplyGainLimit(IReadOnlyDictionary<int, FittingSpectrum> input, Spectrum maximumTargetLevel)
        {
            return input;
        }
    }
}
