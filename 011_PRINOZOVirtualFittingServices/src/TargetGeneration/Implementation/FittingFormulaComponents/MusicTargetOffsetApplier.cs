using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// The music-specific target offset step of the Music formula. It is handed no offsets (no data source of
    /// them reaches it), so, as for a formula with no offset, the target passes unchanged.
    /// </summary>
    public class MusicTargetOffsetApplier : IMusicTargetOffsetApplier
    {
        private readonly ICategorizedLogger _categorizedLogger;

        public MusicTargetOffsetApplier(Logger logger)
        {
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        public IReadOnlyDictionary<int, FittingSpectrum> CreateTargetOffsetAppliedTarget(IReadOnlyDictionary<int, FittingSpectrum> input,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
        {
            input.ThrowIfNull(nameof(input));
            _categorizedLogger.LogMessage(LogLevel.Debug, "No music target offsets: target unchanged", null);
            return input;
        }
    }
}
