using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// The gain threshold limit step of the eStat 2.0 formula. It is handed no limits (no data source of them
    /// reaches it), so, as for an aid with no limit, the target passes unchanged.
    /// </summary>
    public class GainThresholdLimiter : IGainThresholdLimiter
    {
        private readonly ICategorizedLogger _categorizedLogger;

        public GainThresholdLimiter(Logger logger)
        {
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        public IReadOnlyDictionary<int, FittingSpectrum> ApplyGainThresholdLimit(IReadOnlyDictionary<int, FittingSpectrum> input,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
        {
            input.ThrowIfNull(nameof(input));
            _categorizedLogger.LogMessage(LogLevel.Debug, "No gain threshold limits: target unchanged", null);
            return input;
        }
    }
}
